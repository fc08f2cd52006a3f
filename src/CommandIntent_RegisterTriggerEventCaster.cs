/*
 * Registers a trigger event caster through the "rECTrig" command, sending its identifier, hardware
 * pin and fireIsHigh flag. Here the pin comes before the flag, whereas the on/off caster sends its
 * pin last.
 */
using CalveVan;

public class CommandIntent_RegisterTriggerEventCaster :
    AbstractBaseCommandIntent
{
    private const string SERIAL_API_REGISTER_EVENTCASTER_TRIGGER = "rECTrig";

#region public static constant string
    /// <summary>
    /// Display name of this command intent.
    /// </summary>
    public const string NAME = "Register Triger Event Caster";
#endregion

    private TriggerEventCasterHardwareConfiguration hardwareConfiguration;

    public override string UniqueCommandID => SERIAL_API_REGISTER_EVENTCASTER_TRIGGER;

    public CommandIntent_RegisterTriggerEventCaster(TriggerEventCasterHardwareConfiguration hardwareConfiguration) : 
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
                    // A null hardwarePin is sent as 255, so the device always receives three
                    // arguments after the command id.
                    executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_REGISTER_EVENTCASTER_TRIGGER, hardwareConfiguration.identifierString, 
                            hardwareConfiguration.hardwarePin != null ? hardwareConfiguration.hardwarePin.Value : 255, hardwareConfiguration.fireIsHigh);
                }
                break;
        }
        // Set even when no command was built for an unhandled link.
        txComplete = true;
        return executableCommand;
    }
}
