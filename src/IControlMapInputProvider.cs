/*
 * Input source contract with initialize, restore, enable, disable and dispose steps, recording
 * start and end hooks, connection and immediate-read checks, a display name, cloning, and a
 * current-value read whose processing config defaults to null.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public interface IControlMapInputProvider
{
    void Initialize();
    void Restore();
    void Dispose();
    void Enable();
    void Disable();
    void InitializeForRecordingWillBegin(long? expectedRecordingTime);
    void FinalizeAtRecordingEnd();
    bool Connected();
    bool ImmediateReadable();

    string GetDisplayName();

    IControlMapInputProvider Clone();

    LiveInputUtilities.ControlValueType GetControlValueType();
    float ReadCurrent(IControlMapInputProviderProcessingConfig processingConfig = null);
}
