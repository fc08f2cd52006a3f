/*
 * Reads the present position of every configured DYNAMIXEL servo in one synchronised request and
 * reports each value through the controller callbacks. GetNextExecutableCommand builds one entry
 * per servo inside a sync wrapper, in list order. HandleResponse expects an int array in that same
 * order and matches entry i to hardwareConfigurations[i]. Only the Dynamixel link is handled;
 * other links get null and the intent stays unsent.
 */
using System.Collections.Generic;
using CalveVan;

public class CommandIntent_PollPosition :
    AbstractBaseCommandIntent
{
#region public static constant string
    /// <summary>
    /// Display name of this command intent.
    /// </summary>
    public const string NAME = "Poll Effector Position";
#endregion

    /// <summary>
    /// Every entry must be a DynamixelHardwareConfiguration. Any other type makes the as-cast null,
    /// and the property access on it throws.
    /// </summary>
    private List<ISerialHardwareConfiguration> hardwareConfigurations;

    public override string UniqueCommandID => string.Empty;

    public CommandIntent_PollPosition(
        List<ISerialHardwareConfiguration> hardwareConfigurations) : 
        base()
    {
        this.hardwareConfigurations = hardwareConfigurations;
    }

    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        if (txComplete)
        {
            return null;
        }

        switch (communicationType)
        {
            case SerialCommunicationType.Dynamixel:
                {
                    ISyncronizableExecutableCommandBase drives = new ExecutableCommand_DynamixelSyncWrapper("Multi DYNAMIXEL poll position wrapper", this);
                    foreach (var hardware in hardwareConfigurations)
                    {
                        DynamixelHardwareConfiguration config = hardware as DynamixelHardwareConfiguration;
                        // Each entry targets the present-position address and data length from
                        // that servo's own control table.
                        IExecutableCommand drive = new ExecutableCommand_Dynamixel(NAME, this, config.Id, config.Protocol, config.ControlTable.presentPosition, config.ControlTable.presentPositonDataLength) { statusReturnLevelAddress = config.ControlTable.statusReturnLevel };
                        drives.AddCommand(drive);
                    }
                    txComplete = true;
                    rxComplete = false;
                    return drives;
                }

        }

        return null;
    }

    public override bool HandleResponse(object response, ISerialControllerCallbacks callbacks)
    {
        if (rxComplete)
        {
            return false;
        }

        if (!(response is int[]))
        {
            return false;
        }

        int[] posResponses = response as int[];
        // A count mismatch, such as three servos but two values, is logged and rejected without
        // reporting any position.
        if (posResponses.Length != hardwareConfigurations.Count)
        {
            Utils.Log("Recieved unexpected sync response data length", LogLevel.Warning);
            return false;
        }

        for (int i = 0; i < posResponses.Length; i++)
        {
            callbacks.OnHardwareEffectorSignalReported(
                (hardwareConfigurations[i] as DynamixelHardwareConfiguration).EffectorPart,
                posResponses[i]
            );
        }

        rxComplete = true;
        return true;
    }
}
