/*
 * Keeps the old and new identifier of a custom motor so the change can be undone and redone. The
 * constructor reads the current identifier as the old value, and the caller assigns newIdentifier
 * afterwards. Apply and Revert each write one value back, and if the motor is live they switch it
 * off and send a live-changed event.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class CustomMotorIdentifierCommandState : MotorCommandState
{
    public string oldIdentifier;
    public string newIdentifier;

    private CustomMotor customMotor;

    public override void Apply()
    {
        customMotor.IdentifierString = newIdentifier;

        if(customMotor.live) {
            customMotor.SetLive(false);
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(customMotor, false));
        }
    }

    public override void Revert()
    {
        customMotor.IdentifierString = oldIdentifier;

        if (customMotor.live) {
            customMotor.SetLive(false);
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(customMotor, false));
        }
    }

    public override CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public override string GetName()
    {
        return "Custom Motor Identifier";
    }

    /// <summary>
    /// True when the identifier ended where it started, for example when it was edited and then
    /// typed back to its original text.
    /// </summary>
    public override bool IsEquivilent()
    {
        return oldIdentifier == newIdentifier;
    }

    /// <summary>
    /// newIdentifier is not set here. It stays null until the caller assigns it.
    /// </summary>
    public CustomMotorIdentifierCommandState(Motor motor)
    {
        this.customMotor = motor as CustomMotor;
        this.oldIdentifier = customMotor.IdentifierString;
    }
}
