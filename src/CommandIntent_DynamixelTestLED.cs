/*
 * Switches the LED of one Dynamixel unit on or off by writing 1 or 0 to the LED address of its
 * control table. Each call returns the same write and marks transmission finished. Reception
 * always counts as complete, so no reply is awaited.
 */
using CalveVan;

public class CommandIntent_DynamixelTestLED : AbstractBaseDynamixelOnlyCommandIntent
{

    public const string NAME = "Dynamixel LED";

    DynamixelHardwareConfiguration hardwareConfiguration;
    bool on;


    public CommandIntent_DynamixelTestLED(DynamixelHardwareConfiguration hardwareConfiguration, bool on)
    {
        this.hardwareConfiguration = hardwareConfiguration;
        this.on = on;
    }

    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        txComplete = true;
        return new ExecutableCommand_Dynamixel(NAME, this, hardwareConfiguration.Id, hardwareConfiguration.Protocol, hardwareConfiguration.ControlTable.led, hardwareConfiguration.ControlTable.ledDataLength, on ? (uint)1 : (uint)0) { statusReturnLevelAddress = hardwareConfiguration.ControlTable.statusReturnLevel };
    }
}
