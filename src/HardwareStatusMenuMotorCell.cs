/*
 * Renders one motor row in a hardware status list. Configure stores the motor and fills in its
 * status, name, live toggle, icon and identifier label, and decides whether the calibration and
 * reset buttons show. SetLive asks the motor to change its live state and then checks the result.
 * If going live failed, it reverts the toggle and shows a modal explaining the collision;
 * otherwise it broadcasts a live-changed event. SelectMotor switches to configure mode, selects
 * the motor and adjusts the camera zoom.
 */
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;

public class HardwareStatusMenuMotorCell : MonoBehaviour
{
    [SerializeField] EffectorStatusIndicator statusIndicator = null;
    [SerializeField] TextMeshProUGUI nameText = null;
    [SerializeField] JalveVioToggle liveToggle = null;
    [SerializeField] TextMeshProUGUI liveStatusText = null;
    [SerializeField] TextMeshProUGUI identifierText = null;

    [SerializeField] SerializedIconProvider iconProvider = null;
    [SerializeField] Image icon = null;

    [SerializeField] BoltHardwareStatusCalibrationButton boltCalibrationButton = null;
    [SerializeField] GameObject boltResetButton = null;

    Motor motor = null;
    public void Configure(Motor motor)
    {
        this.motor = motor;

        statusIndicator.Configure(motor);
        nameText.text = motor.Name;
        liveToggle.SetState(motor.live, false);
        liveStatusText.text = motor.live ? "LIVE" : "OFF";

        iconProvider.SetIcon(icon, motor);

        // The label defaults to a pin; the two motor types checked below use a different label for
        // the same serial identifier.
        string identifierString = "Pin: ";

        if(motor is CustomMotor)
        {
            identifierString = "Identifier: ";
        }
        else if(motor is Dynamixel)
        {
            identifierString = "ID: ";
        }

        identifierText.text = identifierString + motor.GetSerialIdentifier();

        // The calibration buttons are optional in the prefab; when present, both show only when
        // BoltProject is set and CanCalibrateBoltHack returns true.
        if (boltCalibrationButton != null)
        {
            if (!ProjectDefaults.Instance.BoltProject)
            {
                boltCalibrationButton.gameObject.SetActive(false);
                boltResetButton.SetActive(false);
            }
            else if (ProjectDefaults.Instance.CanCalibrateBoltHack())
            {
                boltCalibrationButton.Configure(motor);
                boltCalibrationButton.gameObject.SetActive(true);
                boltResetButton.SetActive(true);
            }
            else
            {
                boltCalibrationButton.gameObject.SetActive(false);
                boltResetButton.SetActive(false);
            }
        }
    }

    public void SetLive(bool live)
    {
        motor.SetLive(live);

        // A mismatch after SetLive means the motor did not take the requested state.
        if (motor.live != live)
        {
            if (live)
            {
                // Turns the toggle back off, since the motor did not go live.
                liveToggle.SetState(false, true);

                // The failure reason picks the modal text; any other result leaves the message
                // body empty.
                EffectorPart.CouldGoLiveResult result = motor.GetCouldGoLiveResult();
                string pwr = "";
                switch (result.result)
                {
                    case EffectorPart.CouldGoLiveResult.Result.OtherEffectorCollision:

                        pwr = "This motor cannot be set live. It has the same driver and configuration as another motor: " + result.collidedEffector.GetName() + ".";
                        break;
                    case EffectorPart.CouldGoLiveResult.Result.SelfCollision:

                        pwr = "This motor cannot be set live. It has the the same pin used more than once.";
                        break;
                    default:
                        break;
                }

                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Can't set this motor live", pwr)));
            }
        }
        else
        {
            // Reached when the motor accepted the change, including turning off.
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(motor, motor.live));
        }
    }

    public void SelectMotor()
    {
        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Configure);
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(motor);
        CameraControl.Instance.SetZoom();
    }
}
