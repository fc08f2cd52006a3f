/// <summary>
/// Sends one motor resync request through the serial API's "sycM" command, addressed by the motor's
/// identifier. syncType selects the trailing argument. For move it is the numeric syncValue; for
/// the auto clockwise, auto counter-clockwise, home and reset modes it is a fixed token. The first
/// call to GetNextExecutableCommand marks transmission complete.
/// </summary>
public class CommandIntent_ManualResyncMotor : AbstractBaseCommandIntent
{
    private const string SERIAL_API_SYNC_MOTOR = "sycM";
    private const string SYNC_RESET = "rst";
    private const string SYNC_MANUALHOME = "home";
    private const string SYNC_AUTO_CLOCKWISE = "aCW";
    private const string SYNC_AUTO_COUNTERCLOCKWISE = "aCC";

#region public static constant string
    /// <summary>
    /// Display name of this command intent.
    /// </summary>
    public const string NAME = "Manual Resync Motor";
#endregion


    /// <summary>
    /// Sent as the first argument after the command id.
    /// </summary>
    private string identifier;
    /// <summary>
    /// Used only by SyncType.move, where it is sent as the argument. The other modes ignore it.
    /// </summary>
    private int syncValue;
    /// <summary>
    /// Public and writable, so it can be changed after construction. It is read each time a command
    /// is built.
    /// </summary>
    public CommandIntent_ManualResyncMotor.SyncType syncType;

    public override string UniqueCommandID => SERIAL_API_SYNC_MOTOR;

    public CommandIntent_ManualResyncMotor(string identifier, CommandIntent_ManualResyncMotor.SyncType syncType, int syncValue) : base()
    {
        this.identifier = identifier;
        this.syncType = syncType;
        this.syncValue = syncValue;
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
                    switch (syncType)
                    {
                        case CommandIntent_ManualResyncMotor.SyncType.move:
                            // For move, the raw number is sent. For example, syncValue 120
                            // produces the arguments identifier, 120.
                            executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_SYNC_MOTOR, identifier, syncValue);
                            break;
                        case CommandIntent_ManualResyncMotor.SyncType.autoCW:
                            executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_SYNC_MOTOR, identifier, SYNC_AUTO_CLOCKWISE);
                            break;
                        case CommandIntent_ManualResyncMotor.SyncType.autoCC:
                            executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_SYNC_MOTOR, identifier, SYNC_AUTO_COUNTERCLOCKWISE);
                            break;
                        case CommandIntent_ManualResyncMotor.SyncType.home:
                            executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_SYNC_MOTOR, identifier, SYNC_MANUALHOME);
                            break;
                        case CommandIntent_ManualResyncMotor.SyncType.reset:
                            executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_SYNC_MOTOR, identifier, SYNC_RESET); break;
                    }
                }
                break;
        }
        // Set on every call, including links outside the three handled above, where
        // executableCommand stays null.
        txComplete = true;
        return executableCommand;
    }

    public enum SyncType
    {
        move,
        autoCW,
        autoCC,
        home,
        reset
    }
}
