/*
 * Builds one command that sends a hardware configuration's signal range and top speed to the
 * device, tagged with the configuration's identifier. Which fields fill the range depends on the
 * configuration type. Dynamixel links and unknown configuration types get no command. Every call
 * marks transmission complete.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using CalveVan;

public class CommandIntent_UpdateSignalBounds : AbstractBaseCommandIntent
{
    private const string UPDATE_BOUNDS = "upE";
    private const string NAME = "Update Signal Bounds";

    private ISerialHardwareConfiguration hardwareConfiguration;

    public override string UniqueCommandID => UPDATE_BOUNDS;

    public CommandIntent_UpdateSignalBounds(ISerialHardwareConfiguration configuration)
    {
        hardwareConfiguration = configuration;
    }

    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        IExecutableCommand toSend = null;

        switch (communicationType)
        {
            case SerialCommunicationType.Serial:
            case SerialCommunicationType.NetworkedSockets:
            case SerialCommunicationType.Relay:

                int minValue = 0;
                int maxValue = 0;
                int maxSpeed = 0;
                bool setCmd = false;

                // Example: a servo with MinPwm 500, MaxPwm 2500, MaxSpeed 100 and identifier s1
                // yields the raw text upE,s1,500,2500,100.
                switch (hardwareConfiguration)
                {
                    case CustomMotorHardwareConfiguration customMotor:
                        minValue = customMotor.MinSignal;
                        maxValue = customMotor.MaxSignal;
                        maxSpeed = customMotor.MaxSpeed;
                        setCmd = true;
                        break;
                    case ServoHardwareConfiguration servo:
                        minValue = servo.MinPwm;
                        maxValue = servo.MaxPwm;
                        maxSpeed = servo.MaxSpeed;
                        setCmd = true;
                        break;
                    case StepperHardwareConfiguration stepper:
                        // For steppers MaxCounterSteps fills the minimum slot and MaxClockSteps
                        // the maximum.
                        minValue = stepper.MaxCounterSteps;
                        maxValue = stepper.MaxClockSteps;
                        maxSpeed = stepper.MaxSpeed;
                        setCmd = true;
                        break;
                    default:
                        setCmd = false;
                        // No command is sent, so no response will arrive.
                        rxComplete = true;
                        break;
                }

                if(setCmd)
                    toSend = new ExecutableCommand_CalveVanAPI(
                        NAME, this,
                        UPDATE_BOUNDS,
                        hardwareConfiguration.GetIdentifier(),
                        minValue, maxValue, maxSpeed);

                break;
            case SerialCommunicationType.Dynamixel:
                // Dynamixel gets no bounds command here, so receive is marked complete at once and
                // the method returns null.
                rxComplete = true;
                break;
            // Any other link type sends nothing and leaves rxComplete as it was.
            default:
                break;
        }
        txComplete = true;
        return toSend;
    }

}
