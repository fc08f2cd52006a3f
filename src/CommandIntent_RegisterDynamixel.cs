/*
 * Registers a DYNAMIXEL servo in two stages: a write of 1 to the torque address, then an entry on
 * the present-position address. The stage list is built on the first GetNextExecutableCommand
 * call, and one stage is handed out per call. rxComplete follows each stage's read flag, so
 * HandleResponse only takes a reply during a reading stage. That reply is the int position, which
 * clears the effector's curves and is then reported.
 */
using System.Collections.Generic;
using CalveVan;

public class CommandIntent_RegisterDynamixel :
    AbstractBaseCommandIntent
{
#region public static constant string
    /// <summary>
    /// Display name of this command intent.
    /// </summary>
    public const string NAME = "Register DYNAMIXEL";
#endregion

    private DynamixelHardwareConfiguration hardwareConfiguration;
    /// <summary>
    /// Null until the first GetNextExecutableCommand call. IsTxComplete reads its Count, so
    /// querying it before that call throws.
    /// </summary>
    private List<IExecutableCommand> commandStages;

    public override string UniqueCommandID => string.Empty;

    public CommandIntent_RegisterDynamixel(
        DynamixelHardwareConfiguration hardwareConfiguration) : 
        base()
    {
        this.hardwareConfiguration = hardwareConfiguration;
    }

    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        if(commandStages == null)
        {
            commandStages = new List<IExecutableCommand>();
            // Stage order matters: torque is written first, then the position entry is handed out.
            commandStages.Add(new ExecutableCommand_Dynamixel(NAME, this, 
                hardwareConfiguration.Id, hardwareConfiguration.Protocol, hardwareConfiguration.ControlTable.torque, hardwareConfiguration.ControlTable.torqueDataLength, 1u) { statusReturnLevelAddress = hardwareConfiguration.ControlTable.statusReturnLevel });

            commandStages.Add(new ExecutableCommand_Dynamixel(NAME, this,
                hardwareConfiguration.Id, hardwareConfiguration.Protocol, hardwareConfiguration.ControlTable.presentPosition, hardwareConfiguration.ControlTable.presentPositonDataLength) { statusReturnLevelAddress = hardwareConfiguration.ControlTable.statusReturnLevel });
        }

        IExecutableCommand nextCommand = null;

        if (commandStages.Count > 0)
        {
            nextCommand = commandStages[0];
            commandStages.RemoveAt(0);
            // rxComplete becomes the inverse of the stage's read flag. A stage with read false
            // leaves nothing to await; a stage with read true opens HandleResponse for its int
            // result.
            this.rxComplete = !(nextCommand as ExecutableCommand_Dynamixel).read;
        }
        return nextCommand;
    }

    public override bool IsTxComplete => commandStages.Count == 0;

    public override bool IsRxComplete => rxComplete;


    public override bool HandleResponse(object response, ISerialControllerCallbacks callbacks)
    {
        if (rxComplete)
        {
            return false;
        }

        if (!(response is int))
        {
            return false;
        }

        Utils.Log("recieved pos: " + response.ToString(), LogLevel.Info);
        // Curves on the serial effector, if it has one, are cleared before the reported position
        // is passed on.
        this.hardwareConfiguration.EffectorPart.GetSerialEffector()?.ClearAllCurves(false);
        callbacks.OnHardwareEffectorSignalReported(hardwareConfiguration.EffectorPart, (int)response);
        rxComplete = true;
        return true;
    }
}
