/*
 * Registers a colour event caster through the "rECColor" command, sending its identifier and its
 * starting colour as three 0-255 integers. A command is built only for the serial, networked and
 * relay links, and the intent is marked sent after its first call.
 */
using CalveVan;
using UnityEngine;

public class CommandIntent_RegisterColorEventCaster :
    AbstractBaseCommandIntent
{
    private const string SERIAL_API_REGISTER_EVENTCASTER_COLOR = "rECColor";

#region public static constant string
    /// <summary>
    /// Display name of this command intent.
    /// </summary>
    public const string NAME = "Register Color Event Caster";
#endregion

    private ColorEventCasterHardwareConfiguration hardwareConfiguration;

    public override string UniqueCommandID => SERIAL_API_REGISTER_EVENTCASTER_COLOR;

    public CommandIntent_RegisterColorEventCaster(ColorEventCasterHardwareConfiguration hardwareConfiguration) : 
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
                    // Each channel is scaled from Unity's 0-1 range and rounded. For example, r =
                    // 1.0 gives 255 and r = 0.2 gives 51. startColor is invoked separately for
                    // each of the three channels.
                    executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_REGISTER_EVENTCASTER_COLOR, hardwareConfiguration.identifierString,
                            Mathf.RoundToInt(hardwareConfiguration.startColor.Invoke().r * 255f), Mathf.RoundToInt(hardwareConfiguration.startColor.Invoke().g * 255f),
                            Mathf.RoundToInt(hardwareConfiguration.startColor.Invoke().b * 255f));
                }
                break;
        }

        // Set even when no command was built for an unhandled link.
        txComplete = true;
        return executableCommand;
    }
}
