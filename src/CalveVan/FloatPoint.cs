namespace CalveVan
{
    /// <summary>
    /// A point with a fractional X, for curves drawn over a normalized span.
    /// </summary>
    public class FloatPoint
    {
        public float X { get; }
        public float Y { get; }

        public FloatPoint(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
