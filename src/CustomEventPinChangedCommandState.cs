using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for an event's hardware pin; null is a valid pin state (no pin). Only the starting
/// pin is taken; the caller fills newPin after the edit. Any change takes the event offline.
/// </summary>
public class CustomEventPinChangedCommandState : PartCommandState
{
    public EventCaster eventCaster;
    public int? oldPin;
    public int? newPin;

    public CustomEventPinChangedCommandState(EventCaster eventCaster, int? startingPin)
    {
        target = eventCaster;
        this.eventCaster = eventCaster;
        oldPin = startingPin;
        newPin = startingPin;
    }

    public override void Apply()
    {
        SetPin(newPin);
    }

    public override void Revert()
    {
        SetPin(oldPin);
    }

    private void SetPin(int? pin)
    {
        eventCaster.HardwarePin = pin;
        eventCaster.SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(eventCaster, false));
    }

    public override bool IsEquivilent()
    {
        return oldPin == newPin;
    }

    public override string GetName()
    {
        return "Event Hardware Pin";
    }
}
