/// <summary>
/// Two motor signal range options: Default_16 and Int_32.
/// </summary>
public enum MaxMotorSignalRange
{
    Default_16,
    Int_32,
}
