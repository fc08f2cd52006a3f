/*
 * Describes one Dynamixel servo model's control table. It holds the register addresses and data
 * lengths for torque, LED, goal position and present position, along with the status return level
 * address, default protocol and maximum goal position. The ScriptableObject wrapper lets such a
 * table be created as a Unity asset from the Dynamixel menu. Clone gives callers a separate copy
 * to change.
 */
using UnityEngine;
using static ExecutableCommand_Dynamixel;

[CreateAssetMenu(fileName = "DynamixelControlTable", menuName = "Dynamixel/New Control Table", order = 60)]
public class DynamixelControlTableDataObject : ScriptableObject
{
    public DynamixelControlTable controlTable;
}

[System.Serializable]
public class DynamixelControlTable
{
    public string modelName;
    public string seriesName;

    public ushort torque;
    public ExecutableCommand_Dynamixel.DataLength torqueDataLength;

    public ushort led;
    public ExecutableCommand_Dynamixel.DataLength ledDataLength;

    public ushort goalPosition;
    public ExecutableCommand_Dynamixel.DataLength goalPositionDataLength;

    public ushort presentPosition;
    /// <summary>
    /// Data length that belongs to the presentPosition address above.
    /// </summary>
    public ExecutableCommand_Dynamixel.DataLength presentPositonDataLength;

    /// <summary>
    /// Address of the one-byte status return level: 0 answers only a ping, 1 reads too, 2 every
    /// instruction sent to the one servo.
    /// </summary>
    public ushort statusReturnLevel;

    public int defaultProtocol;
    public int maxGoalPosition;

    /// <summary>
    /// Copies every field one by one. All fields are value types or immutable strings, so edits to
    /// the copy never reach the asset's table.
    /// </summary>
    public DynamixelControlTable Clone()
    {
        return new DynamixelControlTable()
        {
            modelName = modelName,
            seriesName = seriesName,
            torque = torque,
            torqueDataLength = torqueDataLength,
            led = led,
            ledDataLength = ledDataLength,
            goalPosition = goalPosition,
            goalPositionDataLength = goalPositionDataLength,
            presentPosition = presentPosition,
            presentPositonDataLength = presentPositonDataLength,
            statusReturnLevel = statusReturnLevel,
            defaultProtocol = defaultProtocol,
            maxGoalPosition = maxGoalPosition
        };
    }
}
