/*
 * Intents for clearing curves and for deregistering effectors and relay controllers. Most are
 * message-only: each sends one fixed command code, plus the effector identifier where the
 * constructor takes one. Deregistering a single effector needs its hardware configuration, because
 * on Dynamixel links it becomes a register write instead of a text command. Deregistering a single
 * relay controller sends an integer identifier.
 */
using CalveVan;

public class CommandIntent_ClearAllCurves : AbstractMessageOnlyCommandIntent
{

    public CommandIntent_ClearAllCurves() : base()
    {

    }
    protected override string GetCommandCode()
    {
        return "xC";
    }

    protected override string GetName()
    {
        return "Clear All Curves";
    }
}

public class CommandIntent_ClearEffectorCurves : AbstractMessageOnlyCommandIntent
{
    /// <summary>
    /// The identifier is sent along with the xUC code, so only that effector's curves are cleared.
    /// </summary>
    public CommandIntent_ClearEffectorCurves(string identifier) : base(identifier)
    {

    }
    protected override string GetCommandCode()
    {
        return "xUC";
    }

    protected override string GetName()
    {
        return "Clear all curves on effector";
    }
}

public class CommandIntent_DeregisterAllEffectors : AbstractMessageOnlyCommandIntent
{
    public CommandIntent_DeregisterAllEffectors() : base()
    {

    }
    protected override string GetCommandCode()
    {
        return "xE";
    }

    protected override string GetName()
    {
        return "Deregister All Effectors";
    }
}

public class CommandIntent_DeregisterEffector : AbstractBaseCommandIntent
{
    public const string NAME = "Deregister Effector";
    const string SERIAL_API_DEREGISTER_EFFECTOR = "xUE";

    ISerialHardwareConfiguration hardwareConfiguration;

    /// <summary>
    /// The configuration is kept rather than its identifier, since the link type is only known when
    /// the command is built.
    /// </summary>
    public CommandIntent_DeregisterEffector(ISerialHardwareConfiguration hardwareConfiguration) : base()
    {
        this.hardwareConfiguration = hardwareConfiguration;
    }

    public override string UniqueCommandID
    {
        get { return SERIAL_API_DEREGISTER_EFFECTOR; }
    }

    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        IExecutableCommand command = null;

        switch (communicationType)
        {
            case SerialCommunicationType.Serial:
            case SerialCommunicationType.NetworkedSockets:
            case SerialCommunicationType.Relay:
                // Text links send the xUE code with the identifier from the hardware
                // configuration. rxComplete stays false, so the base HandleResponse waits for an
                // "OK".
                command = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_DEREGISTER_EFFECTOR, hardwareConfiguration.GetIdentifier());
                txComplete = true;
                break;
            case SerialCommunicationType.Dynamixel:
                // On Dynamixel links the configuration is cast to DynamixelHardwareConfiguration
                // and 0 is written to the torque address of its control table, with the status
                // return level address attached. rxComplete is set at once, so no reply is
                // awaited.
                var dynConfig = hardwareConfiguration as DynamixelHardwareConfiguration;
                command = new ExecutableCommand_Dynamixel(NAME, this, dynConfig.Id, dynConfig.Protocol, dynConfig.ControlTable.torque, dynConfig.ControlTable.torqueDataLength, 00) { statusReturnLevelAddress = dynConfig.ControlTable.statusReturnLevel };
                txComplete = true;
                rxComplete = true;
                break;
        }

        return command;
    }
}

public class CommandIntent_DeregisterRelayController : AbstractBaseCommandIntent
{
    public const string NAME = "Deregister Controller";
    const string SERIAL_API_DEREGISTER_CONTROLLER = "xUCtrl";

    int identifier;

    public CommandIntent_DeregisterRelayController(int identifier) : base()
    {
        this.identifier = identifier;
    }

    public override string UniqueCommandID
    {
        get { return SERIAL_API_DEREGISTER_CONTROLLER; }
    }

    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        // Only text links get a command; for Dynamixel the result is null and both flags stay as
        // they were.
        IExecutableCommand command = null;

        switch (communicationType)
        {
            case SerialCommunicationType.Serial:
            case SerialCommunicationType.NetworkedSockets:
            case SerialCommunicationType.Relay:
                // The integer identifier is passed along with the xUCtrl code.
                command = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_DEREGISTER_CONTROLLER, identifier);
                txComplete = true;
                break;
        }

        return command;
    }
}

public class CommandIntent_DeregisterAllRelayControllers : AbstractMessageOnlyCommandIntent
{
    public CommandIntent_DeregisterAllRelayControllers() : base()
    {

    }
    protected override string GetCommandCode()
    {
        return "xCtrl";
    }

    protected override string GetName()
    {
        return "Deregister All Relay Controllers";
    }
}
