/*
 * Records a Dynamixel's protocol number, which lives in its hardware configuration, so the change
 * can be undone and redone. The caller passes both the old and new protocol to the constructor, so
 * the record is complete once built. Apply and Revert write one of the two values. If the motor is
 * live, they switch it off and send a live-changed event.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class DynamixelProtocolCommandState : MotorCommandState
{
    public int oldProtocol;
    public int newProtocol;

    Dynamixel dynamixel;

    public override void Apply()
    {
        (dynamixel.serializedMotorHardwareConfiguration as SerializedDynamixelHardwareConfiguration).Protocol = newProtocol;

        if (dynamixel.live)
        {
            dynamixel.SetLive(false);
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(dynamixel, false));
        }
    }

    public override void Revert()
    {
        (dynamixel.serializedMotorHardwareConfiguration as SerializedDynamixelHardwareConfiguration).Protocol = oldProtocol;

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
        return "DYNAMIXEL Protocol";
    }

    /// <summary>
    /// Equal numbers, for example 2 and 2, mean this record changes nothing.
    /// </summary>
    public override bool IsEquivilent()
    {
        return oldProtocol == newProtocol;
    }

    /// <summary>
    /// Nothing is read from the motor here. Both values come from the caller.
    /// </summary>
    public DynamixelProtocolCommandState(int oldProtocol, int newProtocol, Dynamixel dynamixel)
    {
        this.oldProtocol = oldProtocol;
        this.newProtocol = newProtocol;
        this.dynamixel = dynamixel;
    }
}
