/*
 * Registers a servo on a direct pin through the "rSVPin" command. It sends, in order, the pin,
 * MinPwm, MaxPwm, MaxSpeed and starting PWM. Unlike the I2C servo intent, no address is sent.
 */
using CalveVan;
public class CommandIntent_RegisterPinServo :
    AbstractBaseCommandIntent
{
    private const string SERIAL_API_REGISTER_PIN_SERVO = "rSVPin";

#region public static constant string
    /// <summary>
    /// Display name of this command intent.
    /// </summary>
    public const string NAME = "Register Pin Servo";
#endregion

    private PinServoHardwareConfiguration hardwareConfiguration;

    public override string UniqueCommandID => SERIAL_API_REGISTER_PIN_SERVO;

    public CommandIntent_RegisterPinServo(PinServoHardwareConfiguration hardwareConfiguration) : 
        base()
    {
        this.hardwareConfiguration = hardwareConfiguration;
    }

    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        IExecutableCommand executableCommand = null;
        switch (communicationType)
        {
            case SerialCommunicationType.Serial:
            case SerialCommunicationType.NetworkedSockets:
            case SerialCommunicationType.Relay:
                {
                    // StartPWM is invoked when the command is built, so the value current then is
                    // sent.
                    executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_REGISTER_PIN_SERVO, hardwareConfiguration.Pin, hardwareConfiguration.MinPwm,
                            hardwareConfiguration.MaxPwm, hardwareConfiguration.MaxSpeed, hardwareConfiguration.StartPWM.Invoke());
                }
                break;
        }
        // Set even when the link is not one of the three handled, in which case null is returned.
        txComplete = true;
        return executableCommand;
    }
}
