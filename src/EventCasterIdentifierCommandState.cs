using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for an event's hardware identifier. The old identifier is read at construction, so
/// build it before the edit; newIdentifier is set by the caller. Any change takes the event
/// offline.
/// </summary>
public class EventCasterIdentifierCommandState : PartCommandState
{
    public EventCaster eventCaster;
    public string oldIdentifier;
    public string newIdentifier;

    public EventCasterIdentifierCommandState(EventCaster eventCaster)
    {
        target = eventCaster;
        this.eventCaster = eventCaster;
        oldIdentifier = eventCaster.userSetIdentifier;
        newIdentifier = oldIdentifier;
    }

    public override void Apply()
    {
        SetIdentifier(newIdentifier);
    }

    public override void Revert()
    {
        SetIdentifier(oldIdentifier);
    }

    private void SetIdentifier(string identifier)
    {
        eventCaster.userSetIdentifier = identifier;
        eventCaster.SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(eventCaster, false));
    }

    public override bool IsEquivilent()
    {
        return oldIdentifier == newIdentifier;
    }

    public override string GetName()
    {
        return "Event Identifier";
    }
}
