/*
 * Registers an I2C servo through the "rSVI2C" command. It sends, in order, its I2C address, pin,
 * MinPwm, MaxPwm, MaxSpeed and starting PWM. A command is built only on the serial, networked and
 * relay links, and the intent is marked sent after one call regardless.
 */
using CalveVan;
public class CommandIntent_RegisterI2CServo :
    AbstractBaseCommandIntent
{
    private const string SERIAL_API_REGISTER_I2C_SERVO = "rSVI2C";

#region public static constant string
    /// <summary>
    /// Display name of this command intent.
    /// </summary>
    public const string NAME = "Register I2C Servo";
#endregion

    private I2CServoHardwareConfiguration hardwareConfiguration;

    public override string UniqueCommandID => SERIAL_API_REGISTER_I2C_SERVO;

    public CommandIntent_RegisterI2CServo(I2CServoHardwareConfiguration hardwareConfiguration) : 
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
                    // StartPWM is invoked when the command is built, so the value current at that
                    // moment is sent.
                    executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_REGISTER_I2C_SERVO, hardwareConfiguration.I2CAddress, hardwareConfiguration.Pin, hardwareConfiguration.MinPwm,
                            hardwareConfiguration.MaxPwm, hardwareConfiguration.MaxSpeed, hardwareConfiguration.StartPWM.Invoke());
                }
                break;
        }
        // Set even when the link is unhandled and null is returned.
        txComplete = true;
        return executableCommand;
    }
}
