/*
 * Lists one cell per input device except pens, built by cloning a template. Configure builds the
 * list and subscribes to InputSystem device changes, and OnDestroy unsubscribes. Device changes
 * add cells for added or reconnected devices and destroy cells for removed or disconnected ones.
 * Cells report a pick through SelectDevice, which forwards it to the parent modal.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.InputSystem;

public class Menu_ControlInputSelectionModal_Devices : MonoBehaviour
{
    [SerializeField] private Transform deviceListParent;
    [SerializeField] private GameObject deviceCellTemplate;
    [SerializeField] private TransitionableObject transition;
    /// <summary>
    /// Keyed by device, so change notifications can find and remove a device's cell and a listed
    /// device is not added twice.
    /// </summary>
    [SerializeField] private Dictionary<InputDevice, ControlMapUsbSelectionDeviceSubcell> spawnedDeviceCells = new Dictionary<InputDevice, ControlMapUsbSelectionDeviceSubcell>();

    LiveControlMapEditInstance editInstance;
    Menu_ControlInputSelectionModal inputSelectionModal;

    public void Configure(LiveControlMapEditInstance editInstance, Menu_ControlInputSelectionModal inputSelectionModal)
    {
        this.editInstance = editInstance;
        this.inputSelectionModal = inputSelectionModal;
        // Activating the template before Instantiate makes each clone start active; the template
        // is deactivated again once cloning is done.
        deviceCellTemplate.SetActive(true);
        spawnedDeviceCells = new Dictionary<InputDevice, ControlMapUsbSelectionDeviceSubcell>();
        var devices = InputSystem.devices;
        foreach (var device in devices)
        {
            if (DeviceIsValid(device))
            {
                GameObject spawned = GameObject.Instantiate(deviceCellTemplate, deviceListParent);
                spawned.transform.SetAsLastSibling();
                ControlMapUsbSelectionDeviceSubcell cell = spawned.GetComponent<ControlMapUsbSelectionDeviceSubcell>();
                cell.Configure(device, this);
                spawnedDeviceCells.Add(device, cell);
            }
        }
        deviceCellTemplate.SetActive(false);
        InputSystem.onDeviceChange += OnDeviceChange;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        transition.Show();
    }

    public void Hide()
    {
        transition.Hide(true, () =>
        {
            gameObject.SetActive(false);
        });
    }

    public void OnDestroy()
    {
        InputSystem.onDeviceChange -= OnDeviceChange;
    }

    private bool DeviceIsValid(InputDevice device)
    {
        // Pens are the only device type excluded.
        if (device is Pen)
            return false;
        return true;
    }

    private void OnDeviceChange(InputDevice device, InputDeviceChange change)
    {
        // An unlisted device gets a cell only on Added or Reconnected, and only if valid. The
        // second check then removes a listed device's cell on Removed or Disconnected. Other
        // change kinds leave the list unchanged.
        if (!spawnedDeviceCells.ContainsKey(device))
        {
            if (change == InputDeviceChange.Added || change == InputDeviceChange.Reconnected)
            {
                if (!DeviceIsValid(device))
                    return;
                deviceCellTemplate.SetActive(true);
                GameObject spawned = GameObject.Instantiate(deviceCellTemplate, deviceListParent);
                spawned.transform.SetAsLastSibling();
                ControlMapUsbSelectionDeviceSubcell cell = spawned.GetComponent<ControlMapUsbSelectionDeviceSubcell>();
                cell.Configure(device, this);
                spawnedDeviceCells.Add(device, cell);
                deviceCellTemplate.SetActive(false);
            }
        }
        if (spawnedDeviceCells.ContainsKey(device))
        {
            if (change == InputDeviceChange.Removed || change == InputDeviceChange.Disconnected)
            {
                Destroy(spawnedDeviceCells[device].gameObject);
                spawnedDeviceCells.Remove(device);
            }
        }
    }

    public void OnAutoDetect()
    {
        // Passes no device to auto-detect, while the USB inputs panel passes its selected device.
        editInstance.RunAutoDetect(null);
        EventsManager.Instance.SendEvent(new UIEvent_HideControlInputSelectionModal());
    }

    public void SelectDevice(InputDevice device)
    {
        inputSelectionModal.SelectDevice(device);
    }

}
