/*
 * Holds a Dynamixel servo's serialized state: goal-position bounds that serve as the signal range,
 * a bus ID and a protocol number. ID and Protocol normalise assigned values, and the ID is the
 * single entry GetPins reports. Cloning copies all four fields; IsEquivilent compares the bounds
 * and the ID after the base check.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using static ExecutableCommand_Dynamixel;

public class SerializedDynamixelHardwareConfiguration : SerializedMotorHardwareConfiguration
{
    public int minGoalPos;
    public int maxGoalPos;

    /// <summary>
    /// The private field is opted in with JsonProperty so that Json.NET persists the ID; Protocol
    /// is public, so it is persisted through its property.
    /// </summary>
    [JsonProperty]
    byte id = 0;
    public byte ID
    {
        get { return id; }
        set
        {
            if (value < 0) value = 0;
            // IDs above 254 are stored as 254, so 255 maps to 254.
            if (value > 254) value = 254;
            id = value; 
        }
    }
    int protocol;
    public int Protocol
    {
        get { return protocol; }
        set
        {
            // Any value of 1 or below, including 0 and negatives, becomes protocol 1; anything
            // higher becomes 2, so 3 gives 2.
            if (value <= 1) protocol = 1;
            else protocol = 2;
        }
    }

    public override List<int> GetPins()
    {
        return new List<int>() { (int)ID };
    }

    public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
    {
        base.DeepCopyOntoClone(clone);

        (clone as SerializedDynamixelHardwareConfiguration).minGoalPos = minGoalPos;
        (clone as SerializedDynamixelHardwareConfiguration).maxGoalPos= maxGoalPos;
        (clone as SerializedDynamixelHardwareConfiguration).ID = ID;
        (clone as SerializedDynamixelHardwareConfiguration).protocol = protocol;
    }

    public override SerializedMotorHardwareConfiguration CreateClone()
    {
        return new SerializedDynamixelHardwareConfiguration();
    }

    public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
    {
        if (!base.IsEquivilent(other)) return false;
        if ((other as SerializedDynamixelHardwareConfiguration).minGoalPos != minGoalPos) return false;
        if ((other as SerializedDynamixelHardwareConfiguration).maxGoalPos != maxGoalPos) return false;
        if ((other as SerializedDynamixelHardwareConfiguration).ID != ID) return false;

        return true;
    }

    public override int MinSignal { get { return minGoalPos; } }
    public override int MaxSignal { get { return maxGoalPos; } }
}
