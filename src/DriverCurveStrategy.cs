/// <summary>
/// Enumerates the two driver curve strategies, Precached and JITInstant.
/// </summary>
public enum DriverCurveStrategy
{
    Precached,
    JITInstant,
}
