/*
 * Three linked live-control contracts. A map tied to one animatable holds a control axis and an
 * input provider for each binding index. The axis is configured from that map, the providers and a
 * serialized configuration, and then yields driver targets. The serialized configuration can be
 * cloned and reports on its bindings.
 */
using System;
using System.Collections.Generic;

public interface ILiveControlAxis
{
    /// <summary>
    /// Yields a target for the given driver, based on what Configure supplied.
    /// </summary>
    IAnimatableDriverTarget GetTarget(IAnimatableDriver driver);

    void Configure(ILiveControlMap controlMap, List<IControlMapInputProvider> inputProviders, ILiveControlAxisSerializedConfiguration configuration);
    void Dispose();
    ILiveControlAxisSerializedConfiguration GetSerializedConfiguration();

    int GetNumerOfExpectedBindings();
    List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType();
    /// <summary>
    /// BeginCallbackOnInput registers an Action for input, and EndSignalOnInput is its counterpart
    /// that ends it.
    /// </summary>
    void BeginCallbackOnInput(Action onInput);
    void EndSignalOnInput();
    void RetargetToOverrideStartIfAppropriate(IAnimatableDriverTarget overrideStart);
    bool IsIncremental();
}

/// <summary>
/// Map contract that is either created new for an animatable through InitAsNew or restored through
/// InitAsRestored, then toggled live or not live, cloned and disposed.
/// </summary>
public interface ILiveControlMap
{
    IAnimatable animatable { get; }
    ILiveControlMap Clone();
    IAnimatableDriverTarget GetTarget();
    IAnimatableDriverTarget GetTargetWithIncrementalOverride(IAnimatableDriverTarget overrideTarget);
    bool DeviceConnected { get; }

    void InitAsNew(IAnimatable animatable);

    void InitAsRestored();
    void Dispose();

    /// <summary>
    /// completeOnly restricts the returned binding indexes to complete bindings.
    /// </summary>
    List<int> GetAllBindingIndexes(bool completeOnly);

    string GetBindingDimensionName(int bindingIndex);
    string GetBindingDisplayName(int bindingIndex);

    bool Live { get; }
    void HandleDeviceStateChanged();
    void SetLive();
    void SetNotLive();

    bool BindingConnected(int bindingIndex);

    /// <summary>
    /// Same begin and end pairing as on the axis, here at map level.
    /// </summary>
    void BeginSignalOnInput(Action onInput);
    void EndSignalOnInput();
    List<LiveInputUtilities.ControlValueType> GetExclusiveControlTypesForRebindIfAny(int bindingIndex);
    void RecieveInputProvider(IControlMapInputProvider inputProvider, int bindingIndex);
    IControlMapInputProvider GetInputProviderAtBindingIndex(int bindingIndex);
    bool BoundToMediaEffector(BotMediaEffector effector);
    /// <summary>
    /// Both arguments default to null, and FinalizeAtRecordingEnd is the matching closing call,
    /// mirroring the same pair on each input provider.
    /// </summary>
    void InitializeForRecordingWillBegin(IAnimatableDriverTarget overrideStartTarget = null, long? expectedRecordingTime = null);
    void FinalizeAtRecordingEnd();
    ILiveControlAxis liveControlAxis { get; }

    ILiveControlAxisSerializedConfiguration GetCachedControlAxisSerializedConfiguration();
}

/// <summary>
/// Serialized axis setup that can be cloned and reports its disconnected binding count and a
/// description for each binding.
/// </summary>
public interface ILiveControlAxisSerializedConfiguration
{

    ILiveControlAxisSerializedConfiguration Clone();
    int GetNumberOfDisconnectedBindings();
    string GetBindingDescription(int binding);
}
