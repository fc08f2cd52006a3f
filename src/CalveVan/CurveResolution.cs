namespace CalveVan
{
    /// <summary>
    /// Tolerances, in ms of curve time, to which a bezier is solved for the time being evaluated.
    /// </summary>
    public static class CurveResolution
    {
        public const float Low = 0.1f;
        public const float Medium = 0.01f;
        public const float High = 0.0001f;
    }
}
