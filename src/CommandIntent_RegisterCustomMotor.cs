/*
 * Registers a custom motor through the "rMTR" command. It sends, in order, the identifier,
 * MinSignal, MaxSignal, MaxSpeed and the starting signal. A command is built only on the serial,
 * networked and relay links, and the intent marks itself sent after its first call either way.
 */
using CalveVan;

public class CommandIntent_RegisterCustomMotor :
    AbstractBaseCommandIntent
{
    private const string SERIAL_API_REGISTER_CUSTOM_MOTOR = "rMTR";

#region public static constant string
    /// <summary>
    /// Display name of this command intent.
    /// </summary>
    public const string NAME = "Register Custom Motor";
#endregion

    private CustomMotorHardwareConfiguration hardwareConfiguration;

    public override string UniqueCommandID => SERIAL_API_REGISTER_CUSTOM_MOTOR;

    public CommandIntent_RegisterCustomMotor(CustomMotorHardwareConfiguration hardwareConfiguration) : 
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
                    // StartSignal is a delegate invoked at build time, so the start value is taken
                    // from the configuration at the moment the command is built.
                    executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_REGISTER_CUSTOM_MOTOR, hardwareConfiguration.identifierString, hardwareConfiguration.MinSignal,
                            hardwareConfiguration.MaxSignal, hardwareConfiguration.MaxSpeed, hardwareConfiguration.StartSignal.Invoke());
                }
                break;
        }
        // Set even when the link is unhandled and executableCommand stays null.
        txComplete = true;
        return executableCommand;
    }
}
