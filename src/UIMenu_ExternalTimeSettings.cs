/*
 * Edits the project's external time code settings: input device, frame rate, channel, and the
 * numeric freewheel, drift, offset and jog values. Every control reads its value from the shared
 * project defaults and writes straight back to them, marking the project's save state dirty on
 * each change. Done restarts external time tracking if it is running, then sends the event that
 * hides this modal.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class UIMenu_ExternalTimeSettings : BaseMenu
{
    [SerializeField]
    private TMP_Dropdown deviceDropdown;

    [SerializeField]
    private TMP_Dropdown frameRateDropdown;

    [SerializeField]
    private TMP_Dropdown channelDropdown;

    [SerializeField]
    private StudioIntInputField freewheelInput;

    [SerializeField]
    private StudioIntInputField driftInput;

    [SerializeField]
    private StudioIntInputField offsetInput;

    [SerializeField]
    private StudioIntInputField jogDurationInput;
    
    [SerializeField]
    private StudioIntInputField jogWiggleInput;   

    private List<string> cachedDeviceNames = new List<string>();

    public override void Configure()
    {
        base.Configure();
        RefreshDeviceDropdown();
        // The frame rate dropdown index is the enum's numeric value, so the option order must
        // match the frame rate enum order. The channel is stored as the dropdown index itself.
        frameRateDropdown.SetValueWithoutNotify((int)ProjectDefaults.Instance.defaults.ltcSettings.frameRate);
        channelDropdown.SetValueWithoutNotify(ProjectDefaults.Instance.defaults.ltcSettings.channel);

        // Each field reads its value through the first callback and writes through the second. The
        // other two callbacks return null and do nothing.
        freewheelInput.Configure(
            () => ProjectDefaults.Instance.defaults.ltcSettings.freewheel,
            val => { ProjectDefaults.Instance.defaults.ltcSettings.freewheel = val; StudioSaveLoad.SetSaveStateDirty(); },
            () => null,
            (s, v) => { });
        driftInput.Configure(
            () => ProjectDefaults.Instance.defaults.ltcSettings.maxDrift,
            val => { ProjectDefaults.Instance.defaults.ltcSettings.maxDrift = val; StudioSaveLoad.SetSaveStateDirty(); },
            () => null,
            (s, v) => { });
        offsetInput.Configure(
            () => ProjectDefaults.Instance.defaults.ltcSettings.offset,
            val => { ProjectDefaults.Instance.defaults.ltcSettings.offset = val; StudioSaveLoad.SetSaveStateDirty(); },
            () => null,
            (s, v) => { });        
        jogDurationInput.Configure(
            () => ProjectDefaults.Instance.defaults.ltcSettings.jogTime,
            val => { ProjectDefaults.Instance.defaults.ltcSettings.jogTime = val; StudioSaveLoad.SetSaveStateDirty(); },
            () => null,
            (s, v) => { });      
        jogWiggleInput.Configure(
            () => ProjectDefaults.Instance.defaults.ltcSettings.jogWiggle,
            val => { ProjectDefaults.Instance.defaults.ltcSettings.jogWiggle = val; StudioSaveLoad.SetSaveStateDirty(); } ,
            () => null,
            (s, v) => { });
    }

    public void RefreshDeviceDropdown()
    {
        deviceDropdown.ClearOptions();

        // The cached list is rebuilt in the same order as the dropdown options, which lets
        // OnDeviceSelected map an option index back to a device name.
        cachedDeviceNames = new List<string>();
        foreach (string device in Microphone.devices)
        {
            cachedDeviceNames.Add(device);
        }
        
        deviceDropdown.AddOptions(cachedDeviceNames);
        // Restores the saved device by its position: for example, with devices Mic A and Mic B and
        // a saved name of Mic B, index 1 is selected. A null or unknown name falls back to the
        // first option.
        if (ProjectDefaults.Instance.defaults.ltcSettings.lastDeviceName != null && cachedDeviceNames.Contains(ProjectDefaults.Instance.defaults.ltcSettings.lastDeviceName))
        {
            deviceDropdown.SetValueWithoutNotify(cachedDeviceNames.IndexOf(ProjectDefaults.Instance.defaults.ltcSettings.lastDeviceName));
        }
        else
        {
            deviceDropdown.SetValueWithoutNotify(0);
        }
    }

    public void OnDeviceSelected(int index)
    {
        ProjectDefaults.Instance.defaults.ltcSettings.lastDeviceName = cachedDeviceNames[index];
        StudioSaveLoad.SetSaveStateDirty();
    }

    public void OnFramerateSelected(int index)
    {
        ProjectDefaults.Instance.defaults.ltcSettings.frameRate = (MinimizedTimeCode.StandardFrameRate)index;
        StudioSaveLoad.SetSaveStateDirty();
    }

    public void OnChannelSelected(int index)
    {
        ProjectDefaults.Instance.defaults.ltcSettings.channel = index;
        StudioSaveLoad.SetSaveStateDirty();
    }

    public void Done()
    {
        // Disabling and then re-enabling restarts a running tracking session after the settings
        // were edited. When tracking is off, nothing is restarted.
        if (LTCManager.Instance.externalTimeTrackingEnabled)
        {
            LTCManager.Instance.DisableExternalTimeTracking();
            LTCManager.Instance.EnableExternalTimeTracking();
        }

        EventsManager.Instance.SendEvent(new UIEvent_HideExternalTimeSettingsModal());
    }
}
