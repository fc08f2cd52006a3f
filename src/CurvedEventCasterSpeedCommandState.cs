/// <summary>
/// Undo step for a curved event's maximum normalized speed. newSpeed is set by the caller once
/// the edit is done.
/// </summary>
public class CurvedEventCasterSpeedCommandState : PartCommandState
{
    public CurvedEventCaster eventCaster;
    public float oldSpeed;
    public float newSpeed;

    public CurvedEventCasterSpeedCommandState(CurvedEventCaster eventCaster)
    {
        target = eventCaster;
        this.eventCaster = eventCaster;
        oldSpeed = eventCaster.MaxNormalizedSpeed;
        newSpeed = oldSpeed;
    }

    public override void Apply()
    {
        eventCaster.MaxNormalizedSpeed = newSpeed;
    }

    public override void Revert()
    {
        eventCaster.MaxNormalizedSpeed = oldSpeed;
    }

    public override bool IsEquivilent()
    {
        return oldSpeed == newSpeed;
    }

    public override string GetName()
    {
        return "Event Max Speed";
    }
}
