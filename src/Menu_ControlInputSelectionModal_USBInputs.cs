/*
 * Shows the controls of one chosen input device as a tree of cells. BuildInputList sets the icon
 * and names, then walks every control. It spawns a parent cell for a control with children and a
 * leaf cell otherwise, indented by depth. Leaf cells receive the rebinding map's exclusive control
 * types when there are any. ControlIsValid filters out certain layouts and some mouse and keyboard
 * controls. OnBack, also triggered when the selected device is removed or disconnected, destroys
 * the cells after the hide transition, clears state and returns the parent modal to the device
 * list.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Menu_ControlInputSelectionModal_USBInputs : MonoBehaviour
{
    [SerializeField] private Transform inputListParent;
    [SerializeField] private GameObject inputCellTemplate;
    [SerializeField] private GameObject inputCellParentTemplate;
    [SerializeField] private TransitionableObject transition;
    [SerializeField] private Image icon;
    [SerializeField] private Sprite iconMouse;
    [SerializeField] private Sprite iconKeyboard;
    [SerializeField] private Sprite iconGamepad;
    [SerializeField] private Sprite iconJoystick;
    [SerializeField] private TextMeshProUGUI deviceNameText;
    [SerializeField] private TextMeshProUGUI autoSelectText;
    /// <summary>
    /// Keyed by control, so a control reached both from allControls and from its parent's recursion
    /// gets only one cell.
    /// </summary>
    [SerializeField] private Dictionary<InputControl, ControlMapUsbSelectionInputSubcell> spawnedInputCells = new Dictionary<InputControl, ControlMapUsbSelectionInputSubcell>();
    InputDevice selectedDevice;

    LiveControlMapEditInstance editInstance;
    Menu_ControlInputSelectionModal inputSelectionModal;
    public void Configure(LiveControlMapEditInstance editInstance, Menu_ControlInputSelectionModal inputSelectionModal)
    {
        this.editInstance = editInstance;
        this.inputSelectionModal = inputSelectionModal;
        // Templates stay inactive except while BuildInputList clones them.
        inputCellTemplate.SetActive(false);
        inputCellParentTemplate.SetActive(false);
        InputSystem.onDeviceChange += OnDeviceChange;
    }

    public void OnDestroy()
    {
        InputSystem.onDeviceChange -= OnDeviceChange;
    }

    private void OnDeviceChange(InputDevice device, InputDeviceChange change)
    {
        // Only the device being shown matters here; its removal or disconnection sends the user
        // back to the device list.
        if(selectedDevice == device)
        {
            if(change == InputDeviceChange.Removed || change == InputDeviceChange.Disconnected)
            {
                OnBack();
            }
        }
    }

    public void OnBack()
    {
        // The cell objects are captured before the dictionary is replaced below, so the hide
        // callback destroys exactly this build's cells.
        List<GameObject> objsToKill = new List<GameObject>();
        foreach (var control in spawnedInputCells.Keys)
        {
            objsToKill.Add(spawnedInputCells[control].gameObject);
        }
        transition.Hide(true, () =>
        {
            foreach (var obj in objsToKill)
            {
                GameObject.Destroy(obj);
            }
            gameObject.SetActive(false);
        });
        spawnedInputCells = new Dictionary<InputControl, ControlMapUsbSelectionInputSubcell>();
        selectedDevice = null;
        inputSelectionModal.OnBack();
    }

    public void OnAutoDetect()
    {
        // Passes the selected device to auto-detect, then hides the modal.
        editInstance.RunAutoDetect(selectedDevice);
        EventsManager.Instance.SendEvent(new UIEvent_HideControlInputSelectionModal());
    }

    public void BuildInputList(InputDevice device)
    {
        selectedDevice = device;
        gameObject.SetActive(true);
        transition.Show();
        // Mouse, keyboard and joystick get their own icons; any other device shows the gamepad
        // icon.
        if (selectedDevice is Mouse)
        {
            icon.sprite = iconMouse;
        }
        else if (selectedDevice is Keyboard)
        {
            icon.sprite = iconKeyboard;
        }
        else if (selectedDevice is Joystick)
        {
            icon.sprite = iconJoystick;
        }
        else
        {
            icon.sprite = iconGamepad;
        }
        deviceNameText.text = selectedDevice.displayName;
        autoSelectText.text = "Auto Detect on " + selectedDevice.displayName;


        inputCellTemplate.SetActive(true);
        inputCellParentTemplate.SetActive(true);
        // Stays null when not rebinding. For a rebind, the map's exclusive types for that binding
        // index are handed to each leaf cell.
        List<LiveInputUtilities.ControlValueType> forcedType = null;
        if(editInstance.rebindingControlMap != null)
        {
            forcedType = editInstance.rebindingControlMap.GetExclusiveControlTypesForRebindIfAny(editInstance.rebindingBindingIndex);
        }
        // allControls already contains child controls, and BuildControl also recurses into
        // children. Leaves and parent controls reached twice are deduplicated by key.
        foreach (var control in selectedDevice.allControls)
        {
            BuildControl(control, 0, forcedType);
        }
        inputCellTemplate.SetActive(false);
        inputCellParentTemplate.SetActive(false);
    }

    private void BuildControl(InputControl control, int depth, List<LiveInputUtilities.ControlValueType> forcedControlTypeIfAny)
    {
        // An invalid control is skipped along with its subtree on this path, though its children
        // still arrive one by one from allControls and are checked themselves.
        if (!ControlIsValid(control))
            return;
        // A parent control that already has a cell falls to the else branch, whose key check skips
        // it, so its children are not walked again.
        if (control.children.Count > 0 && !spawnedInputCells.ContainsKey(control))
        {
            // Parent cells receive only the display name and depth, while leaf cells also get the
            // control, edit instance and allowed types.
            GameObject spawned = GameObject.Instantiate(inputCellParentTemplate, inputListParent);
            ControlMapUsbSelectionInputSubcell cell = spawned.GetComponent<ControlMapUsbSelectionInputSubcell>();
            cell.Configure(control.displayName, depth);
            spawnedInputCells.Add(control, cell);
            foreach (InputControl child in control.children)
            {
                BuildControl(child, depth + 1, forcedControlTypeIfAny);
            }
        }
        else
        {
            if(!spawnedInputCells.ContainsKey(control))
            {
                GameObject spawned = GameObject.Instantiate(inputCellTemplate, inputListParent);
                ControlMapUsbSelectionInputSubcell cell = spawned.GetComponent<ControlMapUsbSelectionInputSubcell>();
                cell.Configure(control, editInstance, depth, forcedControlTypeIfAny);
                spawnedInputCells.Add(control, cell);
            }
        }
    }

    /// <summary>
    /// Rejects listed layout names first. Then, for mouse devices, it rejects paths containing
    /// listed substrings, and for keyboards, listed exact control names.
    /// </summary>
    private bool ControlIsValid(InputControl control)
    {
        if (control.layout == "AnyKey")
        {
            return false;
        }
        if (control.layout == "Bone")
        {
            return false;
        }
        if (control.layout == "Delta")
        {
            return false;
        }
        if (control.layout == "Eyes")
        {
            return false;
        }
        if (control.layout == "Integer")
        {
            return false;
        }
        if (control.layout == "Pose")
        {
            return false;
        }
        if (control.layout == "Quaternion")
        {
            return false;
        }
        if (control.layout == "Touch")
        {
            return false;
        }
        if (control.layout == "TouchPhase")
        {
            return false;
        }
        if (control.layout == "TouchPress")
        {
            return false;
        }

        // Substring matching rejects a control and its children alike; for example, a mouse path
        // such as /Mouse/scroll/x contains "scroll" and is rejected.
        if (control.device.description.deviceClass == "Mouse")
        {
            if(control.path.Contains("leftButton"))
            {
                return false;
            }
            if (control.path.Contains("rightButton"))
            {
                return false;
            }
            if (control.path.Contains("middleButton"))
            {
                return false;
            }
            if (control.path.Contains("delta"))
            {
                return false;
            }
            if (control.path.Contains("pointerId"))
            {
                return false;
            }
            if (control.path.Contains("position"))
            {
                return false;
            }
            if (control.path.Contains("press"))
            {
                return false;
            }
            if (control.path.Contains("radius"))
            {
                return false;
            }
            if (control.path.Contains("scroll"))
            {
                return false;
            }
        }
        // Keyboard checks compare the exact control name, so only these four named controls are
        // excluded.
        if (control.device.description.deviceClass == "Keyboard")
        {
            if (control.name == "anyKey")
            {
                return false;
            }
            if (control.name == "escape")
            {
                return false;
            }
            if (control.name == "space")
            {
                return false;
            }
            if (control.name == "f")
            {
                return false;
            }
        }

        return true;
    }
}
