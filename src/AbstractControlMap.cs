/*
 * Holds a set of input-provider slots that together drive one animatable, and builds or tears down
 * a live control axis as the devices behind those slots connect and disconnect. A map starts with
 * InitAsNew, or with InitAsRestored after deserialization or Clone; both size the slot list and
 * the cached connection list to GetMaxNumberOfBindings. UpdateAxisState is the hub. It compares
 * each provider's current connection with the cached list, enables or disables providers, and
 * raises connection events. It also creates the axis through the subclass, or saves the axis
 * configuration and disposes it. GetTarget then reads from the axis while connected and otherwise
 * holds the driver's current target.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public abstract class AbstractControlMap : ILiveControlMap
{
    [JsonProperty]
    protected bool live = true;
    [JsonProperty]
    protected List<IControlMapInputProvider> inputProviders = new List<IControlMapInputProvider>();

    [JsonIgnore]
    protected List<bool> cachedConnectedStates = new List<bool>();

    [JsonProperty]
    protected ILiveControlAxisSerializedConfiguration controlAxisSerializedConfiguration;
    [JsonIgnore]
    protected ILiveControlAxis controlAxis;

    [JsonProperty]
    public IAnimatable animatable { get; protected set; }

    [JsonIgnore]
    public virtual bool DeviceConnected
    {
        get
        {
            if (controlAxis == null || GetAllBindingIndexes(false).Count == 0)
            {  
                return false;
            }
            foreach (int bindingIndex in GetAllBindingIndexes(false))
            {
                if (!BindingConnected(bindingIndex))
                {
                    return false;
                }
            }
            return true;
        }
    }

    [JsonIgnore]
    public bool Live { get { return live; } }
    [JsonIgnore]
    public ILiveControlAxis liveControlAxis { get { return controlAxis; } }

    

    /// <summary>
    /// Order matters: the subclass instance is created empty, receives copies of the persisted
    /// state, and only then is restored, because InitAsRestored indexes the copied provider list.
    /// </summary>
    public virtual ILiveControlMap Clone()
    {
        AbstractControlMap newControlMap = MakeNewInstance();
        DeepCopyOnto(newControlMap);
        newControlMap.InitAsRestored();
        return newControlMap;
    }

    protected abstract AbstractControlMap MakeNewInstance();

    protected virtual void DeepCopyOnto(AbstractControlMap target)
    {
        // The animatable reference is assigned, not cloned, so original and copy drive the same
        // animatable, while providers and axis configuration are cloned. Cached connection states
        // are not copied; InitAsRestored rebuilds them.
        target.animatable = animatable;

        target.live = live;
        target.inputProviders = new List<IControlMapInputProvider>();
        foreach (var inputProvider in inputProviders)
        {
            target.inputProviders.Add(inputProvider.Clone());
        }
        if (controlAxisSerializedConfiguration != null)
            target.controlAxisSerializedConfiguration = controlAxisSerializedConfiguration.Clone();
        else
            target.controlAxisSerializedConfiguration = null;

    }

    public abstract int GetMaxNumberOfBindings();

    /// <summary>
    /// The slot count comes from the live axis if there is one, else from the saved configuration's
    /// disconnected-binding count, else 1. With completeOnly, slots still holding an Unset provider
    /// are skipped: 3 bindings with slot 1 unset gives [0, 2].
    /// </summary>
    public virtual List<int> GetAllBindingIndexes(bool completeOnly)
    {
        int numberOfBindings = 0;
        if (controlAxis == null)
        {
            if (controlAxisSerializedConfiguration == null) {
                numberOfBindings = 1;
            } else {
                numberOfBindings = controlAxisSerializedConfiguration.GetNumberOfDisconnectedBindings();
            }
        }
        else
        {
            numberOfBindings = controlAxis.GetNumerOfExpectedBindings();
        }
        List<int> indexes = new List<int>();

        for (int i = 0; i < numberOfBindings; i++)
        {
            // Indexes inputProviders directly, so the count derived above must not exceed the slot
            // list length.
            if (completeOnly && inputProviders[i] is ControlMapInputProvider_Unset)
            {
                continue;
            }
            indexes.Add(i);
        }
        return indexes;
    }


    /// <summary>
    /// Fills every slot with an Unset provider and a false connection state, so both lists start
    /// the same length.
    /// </summary>
    public virtual void InitAsNew(IAnimatable animatable)
    {
        this.animatable = animatable;

        var maxNumberOfBindings = GetMaxNumberOfBindings();
        for (int i = 0; i < maxNumberOfBindings; i++)
        {
            inputProviders.Add(new ControlMapInputProvider_Unset());
            cachedConnectedStates.Add(false);
        }
    }

    /// <summary>
    /// Appends to cachedConnectedStates, so it expects that list to start empty, as it is after
    /// deserialization or on a Clone target. Each provider is restored before its connection is
    /// read, and the axis state is then evaluated once.
    /// </summary>
    public virtual void InitAsRestored()
    {
        
        var maxNumberOfBindings = GetMaxNumberOfBindings();
        for (int i = 0; i < maxNumberOfBindings; i++)
        {
            inputProviders[i].Restore();
            cachedConnectedStates.Add(BindingConnected(i));
        }

        UpdateAxisState();
    }

 
    public virtual void Dispose()
    {
        foreach (var inputProvider in inputProviders)
        {
            inputProvider.Dispose();
        }
        if (controlAxis != null)
        {
            // The axis configuration is saved before the axis is disposed, so the persisted map
            // keeps the axis settings.
            controlAxisSerializedConfiguration = controlAxis.GetSerializedConfiguration();
            controlAxis.Dispose();
        }
    }

    public virtual void SetLive()
    {
        live = true;
        // The event is sent on every call, even when the flag does not change.
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapLiveChanged(this));
    }
    public virtual void SetNotLive()
    {
        live = false;
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapLiveChanged(this));
    }



    public virtual bool BindingConnected(int bindingIndex)
    {
        return inputProviders[bindingIndex].Connected();
    }

    /// <summary>
    /// While the device is connected, the axis computes a target from the animatable's driver.
    /// Otherwise the driver's current target is returned, so the animatable holds its position.
    /// </summary>
    public IAnimatableDriverTarget GetTarget()
    {
        IAnimatableDriverTarget animationDriverTarget = null;

        if (DeviceConnected)
        {
              animationDriverTarget = controlAxis.GetTarget(animatable.GetAnimatableDriver());
        }
        else
        {
            animationDriverTarget = animatable.GetAnimatableDriver().GetCurrentTarget();
        }

        return animationDriverTarget;
    }

    public void RecieveInputProvider(IControlMapInputProvider inputProvider, int bindingIndex)
    {
        // A different provider replaces the old one, which is disposed. Replacing slot 0 resets to
        // Unset any other slot whose control value type differs from the new slot 0, so all slots
        // match slot 0's type.
        if (inputProviders[bindingIndex] != inputProvider)
        {
            inputProviders[bindingIndex].Dispose();
            inputProviders[bindingIndex] = inputProvider;

            if (bindingIndex == 0)
            {
                for (int i = 1; i < inputProviders.Count; i++)
                {
                    if (inputProviders[i].GetControlValueType() != inputProviders[0].GetControlValueType())
                    {
                        inputProviders[i].Dispose();
                        inputProviders[i] = new ControlMapInputProvider_Unset();
                    }
                }
            }
        }
        // Runs even when the same provider is passed again.
        cachedConnectedStates[bindingIndex] = BindingConnected(bindingIndex);

        // Any live axis is saved and dropped, so UpdateAxisState below builds a fresh one against
        // the new provider set. With no axis and a REST API provider, a new external API
        // configuration is seeded instead.
        if (controlAxis != null)
        {
            controlAxisSerializedConfiguration = controlAxis.GetSerializedConfiguration();
            controlAxis.Dispose();
            controlAxis = null;
        }
        else if (inputProvider is ControlMapInputProvider_RestAPI)
        {
            controlAxisSerializedConfiguration = new ExternalAPIControlAxis_SerializedConfiguration(); ;
        }

        UpdateAxisState();
    }


    public string GetBindingDisplayName(int bindingIndex)
    {
        return inputProviders[bindingIndex].GetDisplayName();
    }

    abstract protected void InstantiateLiveControlAxis();

    public void HandleDeviceStateChanged()
    {
        
        UpdateAxisState();
        
    }

    public void UpdateAxisState()
    {
        // The map counts as connected when every binding is connected or when slot 0 alone is.
        // Example: with two bindings and only slot 0 connected, an axis is built; with only slot 1
        // connected, it is not.
        bool allConnected = DeviceConnected;
        if (!allConnected && BindingConnected(0))
            allConnected = true;

        if (allConnected)
        {
            bool newAxis = controlAxis == null;
            if (newAxis)
            {
                InstantiateLiveControlAxis();
                EventsManager.Instance.SendEvent(
                    new UIEvent_ControlMapDeviceConnectionStateChanged(this)
                    );
            }
            
            // A new axis enables every slot, later rechecks only the slots whose connection
            // changed, so a provider whose device did not change keeps its value.
            for (int i = 0; i < inputProviders.Count; i++)
            {
                if (newAxis || cachedConnectedStates[i] != BindingConnected(i))
                {
                    cachedConnectedStates[i] = BindingConnected(i);
                    inputProviders[i].Enable();
                }
            }
        }
        else
        {
            // Going disconnected: a connection event is sent, then the axis configuration is saved
            // before the axis is disposed.
            if (controlAxis != null)
            {
                EventsManager.Instance.SendEvent(
                    new UIEvent_ControlMapDeviceConnectionStateChanged(this)
                    );
                controlAxisSerializedConfiguration = controlAxis.GetSerializedConfiguration();
                controlAxis.Dispose();
                controlAxis = null;
            }
            
            // Each slot whose connection changed is recached and disabled, with another connection
            // event per slot, so one call can send several events.
            for (int i = 0; i < inputProviders.Count; i++)
            {
                if (cachedConnectedStates[i] != BindingConnected(i))
                {
                    EventsManager.Instance.SendEvent(
                        new UIEvent_ControlMapDeviceConnectionStateChanged(this)
                        );
                    cachedConnectedStates[i] = BindingConnected(i);
                    inputProviders[i].Disable();
                }
            }
        }
    }

    /// <summary>
    /// Signals start only on a live map with an axis. Ending does not check the live flag, so a map
    /// set not live can still stop an active signal.
    /// </summary>
    public void BeginSignalOnInput( System.Action onInput)
    {
        if (live && liveControlAxis != null)
        {
            liveControlAxis.BeginCallbackOnInput(onInput);
        }
    }
    public void EndSignalOnInput()
    {
        if (liveControlAxis != null)
        {
            liveControlAxis.EndSignalOnInput();
        }
    }


    /// <summary>
    /// Reads from the saved configuration rather than the live axis, and returns an empty string
    /// when there is none.
    /// </summary>
    public string GetBindingDimensionName(int bindingIndex)
    {
        if (controlAxisSerializedConfiguration != null)
            return controlAxisSerializedConfiguration.GetBindingDescription(bindingIndex);
        else
            return "";
    }

    public IControlMapInputProvider GetInputProviderAtBindingIndex(int bindingIndex)
    {
        return inputProviders[bindingIndex];
    }

    /// <summary>
    /// Only slot 0 is checked, and only when it is an audio provider bound to this effector.
    /// </summary>
    public bool BoundToMediaEffector(BotMediaEffector effector)
    {
        if (inputProviders.Count > 0 && GetInputProviderAtBindingIndex(0) is ControlMapInputProvider_Audio && (GetInputProviderAtBindingIndex(0) as ControlMapInputProvider_Audio).mediaEffector == effector)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Providers are prepared first, then the axis may retarget to the override start target.
    /// </summary>
    public virtual void InitializeForRecordingWillBegin(IAnimatableDriverTarget overrideStartTarget, long? expectedRecordingTime)
    {
        foreach (var inputProvider in inputProviders)
        {
            inputProvider.InitializeForRecordingWillBegin(expectedRecordingTime);
        }

        if(controlAxis != null)
        { 
            controlAxis.RetargetToOverrideStartIfAppropriate(overrideStartTarget);
        }

    }

    public void FinalizeAtRecordingEnd()
    {
        foreach (var inputProvider in inputProviders)
        {
            inputProvider.FinalizeAtRecordingEnd();
        }
    }

    /// <summary>
    /// The base ignores the override and returns GetTarget.
    /// </summary>
    public virtual IAnimatableDriverTarget GetTargetWithIncrementalOverride(IAnimatableDriverTarget overrideTarget)
    {
        return GetTarget();
    }

    public ILiveControlAxisSerializedConfiguration GetCachedControlAxisSerializedConfiguration()
    {
        return controlAxisSerializedConfiguration;
    }

    public abstract List<LiveInputUtilities.ControlValueType> GetExclusiveControlTypesForRebindIfAny(int bindingIndex);
}
