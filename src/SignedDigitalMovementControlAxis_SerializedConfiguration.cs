/// <summary>
/// Settings of a d-pad axis (-1, 0, 1). ReturnToNeutral heads for min, neutral or max and
/// Incremental moves while held; speed is the percent of the range covered per second.
/// </summary>
public class SignedDigitalMovementControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    public enum ControlType
    {
        ReturnToNeutral,
        Incremental
    }

    public ControlType controlType = ControlType.ReturnToNeutral;
    public float min = 0;
    public float max = 1;
    public float neutral = 0.5f;
    public float speed = 100;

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
