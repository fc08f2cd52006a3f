/// <summary>
/// Settings of values pushed through the web API.
/// </summary>
public class ExternalAPIControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    /// <summary>
    /// 0 turns smoothing off; only values above 0 smooth, and only for movement targets.
    /// </summary>
    public float smoothingMaster = 0;

    public ILiveControlAxisSerializedConfiguration Clone()
    {
        // A shallow copy is enough for its single float.
        var clone = (ExternalAPIControlAxis_SerializedConfiguration)MemberwiseClone();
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
