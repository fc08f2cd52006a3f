/*
 * Records a change to a Dynamixel's model together with the settings that go with it: protocol,
 * custom control table, maximum goal position and home signal. The constructor snapshots the old
 * values from the motor. After the editor changes the motor, Recapture snapshots the new values,
 * so it must run before Apply or IsEquivilent read them. Apply and Revert push one snapshot onto
 * the motor and turn off live mode unconditionally while the signal limits are set. Control tables
 * are cloned both when captured and when restored.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class DynamixelModelChangedCommandState : MotorCommandState
{
    public string oldModel;
    public string newModel;

    public int oldProtocol;
    public int newProtocol;

    /// <summary>
    /// Each table is filled only if the motor had a control table at capture time. Otherwise it
    /// stays null.
    /// </summary>
    public DynamixelControlTable oldCustomControlTable;
    public DynamixelControlTable newCustomControlTable;

    public Dynamixel dynamixel;

    public int oldMaxGoalPos;
    public int newMaxGoalPos;

    public int oldHomeSignal;
    public int newHomeSignal;

    public override void Apply()
    {
        dynamixel.model = newModel;
        (dynamixel.serializedMotorHardwareConfiguration as SerializedDynamixelHardwareConfiguration).Protocol = newProtocol;
        // A table is restored only when the model is "custom". For any other model, the motor's
        // current table is left as it is.
        if (newModel == "custom")
        {
            // Cloning again gives the motor its own copy, so later edits to the motor cannot
            // change the stored snapshot that a second redo would use.
            dynamixel.customControlTable = newCustomControlTable.Clone();
        }

        // The live flag must be read before the unconditional SetLive(false) below, because after
        // that call it would always be false.
        bool wasLive = dynamixel.live;
        dynamixel.SetLive(false);
        dynamixel.SetMaxSignal(newMaxGoalPos);
        dynamixel.SetHomeSignal(newHomeSignal);

        // This block runs if the motor was live before the SetLive(false) above.
        if (wasLive)
        {
            dynamixel.SetLive(false);
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(dynamixel, false));
        }
    }

    public override void Revert()
    {
        dynamixel.model = oldModel;
        (dynamixel.serializedMotorHardwareConfiguration as SerializedDynamixelHardwareConfiguration).Protocol = oldProtocol;
        // As in Apply, a table is brought back only when the old model is "custom".
        if (oldModel == "custom")
        {
            dynamixel.customControlTable = oldCustomControlTable.Clone();
        }

        bool wasLive = dynamixel.live;
        dynamixel.SetLive(false);
        dynamixel.SetMaxSignal(oldMaxGoalPos);
        dynamixel.SetHomeSignal(oldHomeSignal);

        if (wasLive)
        {
            dynamixel.SetLive(false);
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(dynamixel, false));
        }
    }

    public override CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public override string GetName()
    {
        return "Dynamixel Model";
    }

    /// <summary>
    /// Model and protocol are compared first. Then the tables are compared field by field: goal
    /// position, LED, present position and torque addresses, each with its data length. For
    /// example, equal models and protocols with both tables null give true. A null table on one
    /// side and a table on the other gives false.
    /// </summary>
    public override bool IsEquivilent()
    {
        if (oldModel != newModel)
        {
            return false;
        }

        if (oldProtocol != newProtocol)
        {
            return false;
        }

        if (oldCustomControlTable == null && newCustomControlTable == null)
        {
            return true;
        }
        else if (oldCustomControlTable != null && newCustomControlTable == null)
        {
            return false;
        }
        else if (oldCustomControlTable == null && newCustomControlTable != null)
        {
            return false;
        }

        // Reached only when both tables exist. Fields other than the eight listed here do not
        // affect the result.
        if (oldCustomControlTable.goalPosition != newCustomControlTable.goalPosition)
        {
            return false;
        }

        if (oldCustomControlTable.goalPositionDataLength != newCustomControlTable.goalPositionDataLength)
        {
            return false;
        }

        if (oldCustomControlTable.led != newCustomControlTable.led)
        {
            return false;
        }

        if (oldCustomControlTable.ledDataLength != newCustomControlTable.ledDataLength)
        {
            return false;
        }

        if (oldCustomControlTable.presentPosition != newCustomControlTable.presentPosition)
        {
            return false;
        }

        if (oldCustomControlTable.presentPositonDataLength != newCustomControlTable.presentPositonDataLength)
        {
            return false;
        }

        if (oldCustomControlTable.torque != newCustomControlTable.torque)
        {
            return false;
        }

        if (oldCustomControlTable.torqueDataLength != newCustomControlTable.torqueDataLength)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// newModel and the other new values keep their defaults until Recapture is called.
    /// </summary>
    public DynamixelModelChangedCommandState(Dynamixel dynamixel)
    {
        this.dynamixel = dynamixel;
        oldModel = dynamixel.model;
        oldProtocol = (dynamixel.serializedMotorHardwareConfiguration as SerializedDynamixelHardwareConfiguration).Protocol;
        if (dynamixel.customControlTable != null)
        {
            oldCustomControlTable = dynamixel.customControlTable.Clone();
        }
        oldHomeSignal = dynamixel.GetHomeSignal();
        oldMaxGoalPos = dynamixel.MaximumGoalPos;
    }

    /// <summary>
    /// Call this after the editor has changed the motor. It copies the motor's current model,
    /// protocol, table and signals into the new fields.
    /// </summary>
    public void Recapture() {
        newModel = dynamixel.model;
        newProtocol = (dynamixel.serializedMotorHardwareConfiguration as SerializedDynamixelHardwareConfiguration).Protocol;
        // If the motor has no table, newCustomControlTable keeps whatever it held before.
        if (dynamixel.customControlTable != null) {
            newCustomControlTable = dynamixel.customControlTable.Clone();
        }
        newHomeSignal = dynamixel.GetHomeSignal();
        newMaxGoalPos = dynamixel.MaximumGoalPos;
    }
}
