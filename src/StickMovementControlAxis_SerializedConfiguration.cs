/// <summary>
/// Settings of a stick axis (-1..1). Absolute spans the whole stick over 0..1, Positive/Negative
/// use one half, RangedAbsolute spans minRange..maxRange, Incremental moves at incrementSpeedPercent
/// of the range per second inside minRange..maxRange.
/// </summary>
public class StickMovementControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    public enum ControlType
    {
        Absolute,
        PositiveAbsolute,
        NegativeAbsolute,
        RangedAbsolute,
        Incremental
    }

    public ControlType controlType = ControlType.Absolute;
    public bool inverted;
    public float minRange = 0;
    public float maxRange = 1;
    public float incrementSpeedPercent = 100;
    public float smoothingMaster = 0;

    public ILiveControlAxisSerializedConfiguration Clone()
    {
        return (ILiveControlAxisSerializedConfiguration)MemberwiseClone();
    }

    public int GetNumberOfDisconnectedBindings()
    {
        return 1;
    }

    public string GetBindingDescription(int binding)
    {
        return "";
    }
}
