/// <summary>
/// Driver signal precision choices: Default, Float_32 and Signal.
/// </summary>
public enum DriverSignalPrecision
{
    Default,
    Float_32,
    Signal
}
