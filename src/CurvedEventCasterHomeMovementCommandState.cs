using System.Collections.Generic;

/// <summary>
/// Undo step for a curved event's home movement. newHome is set by the caller once the edit is
/// done; each change jogs the event to its new home.
/// </summary>
public class CurvedEventCasterHomeMovementCommandState : PartCommandState
{
    public CurvedEventCaster eventCaster;
    public float oldHome;
    public float newHome;

    public CurvedEventCasterHomeMovementCommandState(CurvedEventCaster eventCaster)
    {
        target = eventCaster;
        this.eventCaster = eventCaster;
        oldHome = eventCaster.HomeMovement;
        newHome = oldHome;
    }

    public override void Apply()
    {
        SetHome(newHome);
    }

    public override void Revert()
    {
        SetHome(oldHome);
    }

    private void SetHome(float home)
    {
        eventCaster.HomeMovement = home;
        Jogger.SendJog(new List<IAnimatableDriverTarget>() { eventCaster.GetAnimatableDriver().GetHomeTarget() });
    }

    public override bool IsEquivilent()
    {
        return oldHome == newHome;
    }

    public override string GetName()
    {
        return "Event Home Movement";
    }
}
