/// <summary>
/// Settings of an analog button on/off: on past threshold, held or toggled.
/// </summary>
public class AnalogButtonOnOffControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    public enum ControlType
    {
        Hold,
        Toggle
    }

    /// <summary>
    /// Hold or Toggle; GetTarget passes whether this is Toggle on to MakeTarget.
    /// </summary>
    public ControlType controlType = ControlType.Hold;
    public bool inverted = false;
    /// <summary>
    /// Compared with &gt;= against the input's absolute value.
    /// </summary>
    public float threshold = 0.5f;
    public float smoothingMaster = 0;

    public ILiveControlAxisSerializedConfiguration Clone()
    {
        // All fields are value types, so the shallow copy shares nothing with the original.
        var clone = (AnalogButtonOnOffControlAxis_SerializedConfiguration)MemberwiseClone();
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
