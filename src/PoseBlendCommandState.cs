/// <summary>
/// Base for pose-blend undo states: holds the PoseBlend, always affects save state, sits in the
/// Configure domain and by default is never a no-op.
/// </summary>
public abstract class PoseBlendCommandState : ICommandState
{
    public PoseBlend poseBlend;

    public abstract void Apply();

    public abstract string GetName();

    public abstract void Revert();
 
    public bool EffectsSaveState()
    {
        return true;
    }

    public CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public virtual bool IsEquivilent()
    {
        return false;
    }
}
