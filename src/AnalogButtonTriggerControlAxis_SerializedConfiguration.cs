/// <summary>
/// Settings of an analog button trigger: fires as the value crosses threshold.
/// </summary>
public class AnalogButtonTriggerControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    public enum ControlType
    {
        FireOnPress,
        FireOnRelease,
        FireOnBoth
    }

    /// <summary>
    /// Picks the two flags GetTarget passes; FireOnBoth sets both.
    /// </summary>
    public ControlType controlType = ControlType.FireOnPress;
    /// <summary>
    /// Compared with &gt;= against the input's absolute value.
    /// </summary>
    public float threshold = 0.5f;
    public float smoothingMaster = 0;

    public ILiveControlAxisSerializedConfiguration Clone()
    {
        // Only value-type fields, so the shallow copy shares nothing with the original.
        var clone = (AnalogButtonTriggerControlAxis_SerializedConfiguration)MemberwiseClone();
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
