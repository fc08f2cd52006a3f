/*
 * Registers a curved event caster through the "rECC" command, sending its identifier, maximum
 * speed, starting movement and hardware pin. Unlike the other register intents here, it passes the
 * link configuration's curve precision to the command constructor. One command is built per call
 * on the serial, networked and relay links, and txComplete is set on every call.
 */
using CalveVan;

public class CommandIntent_RegisterCurvedEventCaster :
    AbstractBaseCommandIntent
{
    private const string SERIAL_API_REGISTER_EVENTCASTER_CURVE = "rECC";

    private const string NAME = "Register Curved Event Caster";

    /// <summary>
    /// startMovement is read by invoking it each time a command is built, so its current value is
    /// sent.
    /// </summary>
    private CurvedEventCasterHardwareConfiguration hardwareConfiguration;

    public override string UniqueCommandID => SERIAL_API_REGISTER_EVENTCASTER_CURVE;

    public CommandIntent_RegisterCurvedEventCaster(CurvedEventCasterHardwareConfiguration hardwareConfiguration) : 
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
                    // Precision is read from the configuration, which must be a
                    // CommandConfiguration_CalveVanAPI; otherwise the cast is null and the
                    // call throws. Without a pin, 255 is sent in its place.
                    executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, (commandConfiguration as CommandConfiguration_CalveVanAPI).curveSignalPrecision, SERIAL_API_REGISTER_EVENTCASTER_CURVE, hardwareConfiguration.identifierString, hardwareConfiguration.maxSpeed,
                            hardwareConfiguration.startMovement.Invoke(), hardwareConfiguration.hardwarePin != null ? hardwareConfiguration.hardwarePin.Value : 255);
                }
                break;
        }
        // Set even when the link is unhandled and null is returned.
        txComplete = true;
        return executableCommand;
    }

}
