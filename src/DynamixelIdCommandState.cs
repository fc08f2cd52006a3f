/*
 * Stores a Dynamixel motor's ID as a byte in its Dynamixel hardware configuration so the change
 * can be undone and redone. Apply and Revert write either newId or oldId into that configuration.
 * If the motor is live, they then switch it off and send a live-changed event.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class DynamixelIdCommandState : MotorCommandState
{
    public byte oldId;
    public byte newId;

    Dynamixel dynamixel;

    public override void Apply()
    {
        (dynamixel.serializedMotorHardwareConfiguration as SerializedDynamixelHardwareConfiguration).ID = newId;

        if (dynamixel.live)
        {
            dynamixel.SetLive(false);
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(dynamixel, false));
        }
    }

    public override void Revert()
    {
        (dynamixel.serializedMotorHardwareConfiguration as SerializedDynamixelHardwareConfiguration).ID = oldId;

        if (dynamixel.live)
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
        return "DYNAMIXEL Id";
    }

    public override bool IsEquivilent()
    {
        // Bytes compare by value, so an old ID of 3 and a new ID of 3 count as no change.
        return oldId == newId;
    }

    /// <summary>
    /// Unlike the custom motor identifier, the old ID is supplied by the caller instead of being
    /// read from the motor. newId stays 0 until the caller assigns it.
    /// </summary>
    public DynamixelIdCommandState(byte oldId, Dynamixel dynamixel)
    {
        this.oldId = oldId;
        this.dynamixel = dynamixel;
    }
}
