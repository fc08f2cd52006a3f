/*
 * Edits the control type and numeric limits of a signed digital movement axis. Configure pulls the
 * axis and its serialized configuration from the live control map, selects the current type in the
 * dropdown and builds the view. Changing the type writes it into the configuration, rebuilds the
 * view and broadcasts a control-type-changed event for the axis. Each input field is bound with
 * lambdas that read and write the configuration object directly.
 */
using JalveVio.Bottango.UI;
using UnityEngine;
using TMPro;
using JalveVio.Core.Events;

public class ControlMapConfiguration_SignedDigitalMovementCell : MonoBehaviour
{
    SignedDigitalMovementControlAxis controlAxis;
    ILiveControlMap controlMap;
    SignedDigitalMovementControlAxis_SerializedConfiguration configuration;

    [SerializeField]
    TMP_Dropdown controlTypeDropdown;
    [SerializeField]
    StudioFloatInputField minInput;
    [SerializeField]
    StudioFloatInputField maxInput;

    [SerializeField]
    GameObject neutralParent;
    [SerializeField]
    StudioFloatInputField neutralInput;

    [SerializeField]
    StudioFloatInputField speedInput;

    public void Configure(ILiveControlMap controlMap)
    {
        this.controlMap = controlMap;
        controlAxis = controlMap.liveControlAxis as SignedDigitalMovementControlAxis;
        // Both casts assume that the map's axis is a SignedDigitalMovementControlAxis whose
        // configuration is of the matching serialized type.
        configuration = controlAxis.configuration as SignedDigitalMovementControlAxis_SerializedConfiguration;

        // The dropdown index is the ControlType enum value itself, so the dropdown options must
        // follow the enum order.
        controlTypeDropdown.SetValueWithoutNotify((int)configuration.controlType);
        UpdateView();
    }

    public void SetControlType(int value)
    {
        configuration.controlType = (SignedDigitalMovementControlAxis_SerializedConfiguration.ControlType)value;
        // The configuration is updated and the fields are rebound before the event goes out, so a
        // listener that reads the axis sees the new type.
        UpdateView();
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapAxisControlTypeChanged(controlAxis));
    }

    void UpdateView()
    {
        // The fields are rebound each time this runs. ReturnToNeutral shows the neutral row and
        // binds min, max, speed and neutral. Incremental hides the neutral row and binds only min,
        // max and speed. Any other type leaves the fields as they were.
        switch (configuration.controlType)
        {
            case SignedDigitalMovementControlAxis_SerializedConfiguration.ControlType.ReturnToNeutral:
                neutralParent.SetActive(true);
                // Only the getter and setter lambdas do work. The third callback returns null, the
                // command-state callback is empty, and the last argument is null.
                minInput.Configure(() => configuration.min,
                                    (float val) => { configuration.min = val; },
                                    () => null,
                                    (ICommandState cs, float val) => { }, null);

                maxInput.Configure(() => configuration.max,
                                    (float val) => { configuration.max = val; },
                                    () => null,
                                    (ICommandState cs, float val) => { }, null);

                speedInput.Configure(() => configuration.speed,
                                    (float val) => { configuration.speed = val; },
                                    () => null,
                                    (ICommandState cs, float val) => { }, null);

                neutralInput.Configure(() => configuration.neutral,
                                    (float val) => { configuration.neutral = val; },
                                    () => null,
                                    (ICommandState cs, float val) => { }, null);
                break;
            case SignedDigitalMovementControlAxis_SerializedConfiguration.ControlType.Incremental:
                neutralParent.SetActive(false);

                minInput.Configure(() => configuration.min,
                                    (float val) => { configuration.min = val; },
                                    () => null,
                                    (ICommandState cs, float val) => { }, null);

                maxInput.Configure(() => configuration.max,
                                    (float val) => { configuration.max = val; },
                                    () => null,
                                    (ICommandState cs, float val) => { }, null);

                speedInput.Configure(() => configuration.speed,
                                    (float val) => { configuration.speed = val; },
                                    () => null,
                                    (ICommandState cs, float val) => { }, null);
                break;
            default:
                break;
        }
    }
}
