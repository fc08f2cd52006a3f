using Newtonsoft.Json;

namespace CalveVan
{
    /// <summary>
    /// A point on a curve: X is a time in milliseconds, Y a movement value. Immutable, so a point
    /// may be shared between keyframes and curves.
    /// </summary>
    public class Point
    {
        public long X { get; }
        public float Y { get; }

        [JsonConstructor]
        public Point(long x, float y)
        {
            X = x;
            Y = y;
        }

        public override bool Equals(object obj)
        {
            return obj is Point other && other.X == X && other.Y == Y;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397);
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
