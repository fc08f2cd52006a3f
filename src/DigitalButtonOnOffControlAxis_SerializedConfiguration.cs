/// <summary>
/// Settings of a digital button on/off: held or toggled.
/// </summary>
public class DigitalButtonOnOffControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    public enum ControlType
    {
        Hold,
        Toggle
    }

    /// <summary>
    /// Hold and not inverted are what an axis gets when no matching configuration is restored.
    /// </summary>
    public ControlType controlType = ControlType.Hold;
    public bool inverted = false;

    public ILiveControlAxisSerializedConfiguration Clone()
    {
        // A shallow copy is enough because both fields are value types.
        var clone = (DigitalButtonOnOffControlAxis_SerializedConfiguration)MemberwiseClone();
        return clone;
    }

    public int GetNumberOfDisconnectedBindings()
    {
        // Always one, whatever the settings.
        return 1;
    }

    public string GetBindingDescription(int binding)
    {
        return "";
    }
}
