using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for the level a trigger event fires at. Any change takes the event offline, as the
/// edit itself does.
/// </summary>
public class CustomEventTriggerIsHighChangedCommandState : PartCommandState
{
    public EventCaster eventCaster;
    public bool oldIsHigh;
    public bool newIsHigh;

    public CustomEventTriggerIsHighChangedCommandState(EventCaster eventCaster, bool oldIsHigh, bool newIsHigh)
    {
        target = eventCaster;
        this.eventCaster = eventCaster;
        this.oldIsHigh = oldIsHigh;
        this.newIsHigh = newIsHigh;
    }

    public override void Apply()
    {
        SetIsHigh(newIsHigh);
    }

    public override void Revert()
    {
        SetIsHigh(oldIsHigh);
    }

    private void SetIsHigh(bool isHigh)
    {
        (eventCaster as TriggerEventCaster).fireIsHigh = isHigh;
        eventCaster.SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(eventCaster, false));
    }

    public override bool IsEquivilent()
    {
        return oldIsHigh == newIsHigh;
    }

    public override string GetName()
    {
        return "Event Trigger High/Low";
    }
}
