/*
 * Acts as the root of the input-selection modal. Configure resets the modal to the device list and
 * configures the three sub-panels with the shared edit instance. When a rebind's allowed control
 * types exclude audio, it makes the microphone and audio choices non-interactable. Sub-panels call
 * back into SelectDevice and OnBack to move between the device list, the input list and the
 * microphone list, updating the hint text each time. The remaining handlers choose a non-device
 * source (audio file, microphone, REST API, closed-loop motor), write it onto the map through the
 * edit instance and hide the modal by event. Cancelling audio or closed-loop selection reopens the
 * modal.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Menu_ControlInputSelectionModal : BaseMenu
{

    private LiveControlMapEditInstance editInstance;
    [SerializeField] private GameObject deviceOverallParent;
    [SerializeField] private GameObject inputOverallParent;
    [SerializeField] private Menu_ControlInputSelectionModal_Devices devices;
    [SerializeField] private Menu_ControlInputSelectionModal_USBInputs usbInputs;
    [SerializeField] private Menu_ControlInputSelectionModal_Microphones microphones;
    [SerializeField] private CanvasGroup micCanvasGroup;
    [SerializeField] private CanvasGroup audioCanvasGroup;
    [SerializeField] private TextMeshProUGUI hintText;
    private string devicesHint = "Select the input device you'd like to record";
    private string usbHint = "Select the specific input on the this device";
    private string microphoneHint = "Select the microphone to use";

    public void Configure(LiveControlMapEditInstance editInstance)
    {
        this.editInstance = editInstance;
        deviceOverallParent.SetActive(true);
        inputOverallParent.SetActive(false);
        devices.Configure(editInstance, this);
        usbInputs.Configure(editInstance, this);
        microphones.Configure(editInstance, this);
        hintText.text = devicesHint;
        if(editInstance.rebindingControlMap != null)
        {
            // A null list means no restriction; a non-null list without Audio disables the
            // microphone and audio groups.
            List<LiveInputUtilities.ControlValueType> types = editInstance.rebindingControlMap.GetExclusiveControlTypesForRebindIfAny(editInstance.rebindingBindingIndex);
            if(types != null && !types.Contains(LiveInputUtilities.ControlValueType.Audio))
            {
                micCanvasGroup.interactable = false;
                audioCanvasGroup.interactable = false;
            }
        }
    }

    public void OnCancel()
    {
        EventsManager.Instance.SendEvent(new UIEvent_HideControlInputSelectionModal());
    }

    public void OnBack()
    {
        // Returns from the input or microphone list to the device list.
        devices.Show();
        hintText.text = devicesHint;
    }

    public void OnClose()
    {
        EventsManager.Instance.SendEvent(new UIEvent_HideControlInputSelectionModal());
        // rebindingIsNew decides where closing leads: a new binding returns to the edit control
        // scheme modal, and an existing one to its map settings.
        if (editInstance.rebindingIsNew)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowEditControlSchemeModal());
        }
        else
        {
            editInstance.ShowMapSettings();
        }
    }

    public void SelectDevice(InputDevice device)
    {
        usbInputs.BuildInputList(device);
        hintText.text = usbHint;
        devices.Hide();
    }

    public void OnAudioTrack()
    {
        // The media modal is shown first and this modal is then hidden. OnMediaSelect and
        // OnMediaCancel take over from here, and the cancel path reopens this modal with the same
        // edit instance.
        EventsManager.Instance.SendEvent(new UIEvent_ShowMediaSelectModal(
            MediaManager.Instance,
            new List<MediaPath>(),
            OnMediaSelect,
            OnMediaCancel,
            "Select an audio/video file",
            "Select an audio/video file to use as an input for audio reactive movement",
            "No Imported Audio or Video",
            "Import audio and video files into the project in the media tab."));
        EventsManager.Instance.SendEvent(new UIEvent_HideControlInputSelectionModal());
    }

    public void OnMicrophone()
    {
        devices.Hide();
        hintText.text = microphoneHint;
        microphones.Show();
    }

    public void OnRestAPI()
    {
        editInstance.SetRestAPIOnMap();
        EventsManager.Instance.SendEvent(new UIEvent_HideControlInputSelectionModal());
    }

    public void OnClosedLoop()
    {
        // Only effectors reporting IsClosedLoop are offered. With none, a generic modal explains
        // why, and this modal stays open.
        List<ISelectable> closedLoopEffectors = new List<ISelectable>();
        var effectors = PartDepot.Instance.GetParts<EffectorPart>();
        foreach (var effector in effectors)
        {
            if(effector.IsClosedLoop())
            {
                closedLoopEffectors.Add(effector);
            }
        }
        if(closedLoopEffectors.Count == 0)
        {
            GenericModalData data = new GenericModalData("No Closed Loop Motors", "Add at least one closed loop motor to your project (DYNAMIXEL, etc.)");
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(data));
            return;
        }
        EventsManager.Instance.SendEvent(new UIEvent_HideControlInputSelectionModal());
        // The modal is hidden first, then indication begins over the offered effectors; the result
        // arrives in OnClosedLoopIndication.
        StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(closedLoopEffectors, OnClosedLoopIndication, false);
    }

    private void OnClosedLoopIndication(ISelectable effector)
    {
        if(effector is EffectorPart part)
        {
            editInstance.SetClosedLoopEffectorOnMap(part);
        }
        else
        {
            // Anything other than an EffectorPart reopens this modal with the same edit instance.
            EventsManager.Instance.SendEvent(new UIEvent_ShowControlInputSelectionModal(editInstance));
        }
    }

    private void OnMediaSelect(MediaPath mediaPath)
    {
        // Stores the chosen file on the map, then hides the media modal; this modal was already
        // hidden in OnAudioTrack.
        editInstance.SetAudioMediaPathOnMap(mediaPath);
        EventsManager.Instance.SendEvent(new UIEvent_HideMediaSelectModal());
    }

    private void OnMediaCancel()
    {
        EventsManager.Instance.SendEvent(new UIEvent_ShowControlInputSelectionModal(editInstance));
    }
}
