/// <summary>
/// Fills a binding slot that has no input yet: never connected, always reads 0.
/// </summary>
public class ControlMapInputProvider_Unset : IControlMapInputProvider
{
    public void Initialize() { }
    public void Restore() { }
    public void Dispose() { }
    public void Enable() { }
    public void Disable() { }
    public void InitializeForRecordingWillBegin(long? expectedRecordingTime) { }
    public void FinalizeAtRecordingEnd() { }
    /// <summary>
    /// Never connected, yet immediately readable, so callers get 0 without waiting.
    /// </summary>
    public bool Connected() { return false; }
    public bool ImmediateReadable() { return true; }
    public string GetDisplayName() { return "Not Set"; }
    /// <summary>
    /// Returns a fresh instance, since there is no state to copy.
    /// </summary>
    public IControlMapInputProvider Clone() { return new ControlMapInputProvider_Unset(); }
    public LiveInputUtilities.ControlValueType GetControlValueType() { return LiveInputUtilities.ControlValueType.Invalid; }
    /// <summary>
    /// Any processing config is ignored.
    /// </summary>
    public float ReadCurrent(IControlMapInputProviderProcessingConfig processingConfig = null) { return 0; }
}
