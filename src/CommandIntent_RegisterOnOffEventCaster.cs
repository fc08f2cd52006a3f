/*
 * Registers an on/off event caster through the "rECOnOff" command, sending its identifier, whether
 * it starts on, and its hardware pin. One command is built per call on the serial, networked and
 * relay links, and txComplete is set after any call.
 */
using CalveVan;

public class CommandIntent_RegisterOnOffEventCaster :
    AbstractBaseCommandIntent
{
    private const string SERIAL_API_REGISTER_EVENTCASTER_ONOFF = "rECOnOff";

#region public static constant string
    /// <summary>
    /// Display name of this command intent.
    /// </summary>
    public const string NAME = "Register On Off Event Caster";
#endregion

    private OnOffEventCasterHardwareConfiguration hardwareConfiguration;

    public override string UniqueCommandID => SERIAL_API_REGISTER_EVENTCASTER_ONOFF;

    public CommandIntent_RegisterOnOffEventCaster(OnOffEventCasterHardwareConfiguration hardwareConfiguration) : 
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
                    // getStartOn is evaluated at build time. A missing pin is sent as 255; for
                    // example, a null hardwarePin gives the arguments identifier, startOn, 255.
                    executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_REGISTER_EVENTCASTER_ONOFF, hardwareConfiguration.identifierString, hardwareConfiguration.getStartOn.Invoke()
                            , hardwareConfiguration.hardwarePin != null ? hardwareConfiguration.hardwarePin.Value : 255);
                }
                break;
        }
        // Set even when no command was built for an unhandled link.
        txComplete = true;
        return executableCommand;
    }
}
