/// <summary>
/// Settings of a digital button trigger.
/// </summary>
public class DigitalButtonTriggerControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    /// <summary>
    /// The trigger axis only tests for FireOnPress and FireOnRelease, so FireOnBoth enables both
    /// edges.
    /// </summary>
    public enum ControlType
    {
        FireOnPress,
        FireOnRelease,
        FireOnBoth
    }

    public ControlType controlType = ControlType.FireOnPress;

    public ILiveControlAxisSerializedConfiguration Clone()
    {
        // A shallow copy is enough since the only field is an enum.
        var clone = (DigitalButtonTriggerControlAxis_SerializedConfiguration)MemberwiseClone();
        return clone;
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
