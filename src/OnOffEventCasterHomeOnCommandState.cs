using System.Collections.Generic;

/// <summary>
/// Undo step for whether an on/off event is on at home. The old state is read at construction;
/// newOn is set by the caller once the edit is done. Each change jogs the event to its new home.
/// </summary>
public class OnOffEventCasterHomeOnCommandState : PartCommandState
{
    public OnOffEventCaster eventCaster;
    public bool oldOn;
    public bool newOn;

    public OnOffEventCasterHomeOnCommandState(OnOffEventCaster eventCaster)
    {
        target = eventCaster;
        this.eventCaster = eventCaster;
        oldOn = eventCaster.onAtHome;
        newOn = oldOn;
    }

    public override void Apply()
    {
        SetOnAtHome(newOn);
    }

    public override void Revert()
    {
        SetOnAtHome(oldOn);
    }

    private void SetOnAtHome(bool on)
    {
        eventCaster.onAtHome = on;
        Jogger.SendJog(new List<IAnimatableDriverTarget>() { eventCaster.GetAnimatableDriver().GetHomeTarget() });
    }

    public override bool IsEquivilent()
    {
        return oldOn == newOn;
    }

    public override string GetName()
    {
        return "Event On At Home";
    }
}
