/// <summary>
/// Base record for media effector changes; defaults do nothing, are never equivalent, belong to
/// the Media domain and mark the save dirty.
/// </summary>
public abstract class MediaCommandState : ICommandState
{
    public BotMediaEffector mediaEffector;

    public virtual void Apply()
    {
    }

    public virtual void Revert()
    {
    }

    public virtual bool IsEquivilent()
    {
        return false;
    }

    public virtual CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Media;
    }

    public virtual string GetName()
    {
        return "Override name for Media Command State";
    }

    public virtual bool EffectsSaveState()
    {
        return true;
    }
}
