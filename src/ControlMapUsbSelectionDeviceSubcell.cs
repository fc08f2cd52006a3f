/*
 * A row for one Input System device in the device list of the input selection modal; Configure
 * labels it with the device name and an icon picked by device type, and Select passes the device
 * back to the owning device list.
 */
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Utility;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ControlMapUsbSelectionDeviceSubcell : MonoBehaviour {

    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private Image icon;
    [SerializeField] private Sprite iconMouse;
    [SerializeField] private Sprite iconKeyboard;
    [SerializeField] private Sprite iconGamepad;
    [SerializeField] private Sprite iconJoystick;

    private InputDevice device;
    private Menu_ControlInputSelectionModal_Devices selectionModalDevices;

    public void Configure(InputDevice device, Menu_ControlInputSelectionModal_Devices selectionModalDevices) {
        this.device = device;
        this.selectionModalDevices = selectionModalDevices;

        nameText.text = device.name;
        // Checks run mouse, keyboard, joystick in that order, and any other device falls through
        // to the gamepad icon.
        if (device is Mouse) {
            icon.sprite = iconMouse;
        } else if (device is Keyboard) {
            icon.sprite = iconKeyboard;
        } else if (device is Joystick) {
            icon.sprite = iconJoystick;
        } else {
            icon.sprite = iconGamepad;
        }
    }

    public void Select() {
        selectionModalDevices.SelectDevice(device);
    }

}
