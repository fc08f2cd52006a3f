/*
 * A list row for one microphone device in the input selection modal; Configure stores the device
 * name and edit instance, and Select assigns that device to the edited map and closes the modal.
 */
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Utility;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ControlMapSelectionMicrophoneSubcell : MonoBehaviour {

    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private CanvasGroup canvasGroup;

    private LiveControlMapEditInstance editInstance;

    public void Configure(string deviceName, LiveControlMapEditInstance editInstance, bool disabled) {
        nameText.text = deviceName;
        this.editInstance = editInstance;
        if (disabled) {
            canvasGroup.interactable = false;
        }
    }

    public void Select() {
        // The device name is read back from the label text set in Configure.
        editInstance.SetMicrophoneDeviceOnMap(nameText.text);

        EventsManager.Instance.SendEvent(
            new UIEvent_HideControlInputSelectionModal());
    }

}
