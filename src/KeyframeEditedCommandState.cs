using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Base for edits of existing keyframes: created before the change, Recapture stores the values
/// after it. Belongs to the Animate domain.
/// </summary>
public abstract class KeyframeEditedCommandState : ICommandState
{
    public abstract void Apply();
    public abstract void Revert();
    public abstract bool IsEquivilent();
    public abstract string GetName();

    /// <summary>
    /// Stores the keyframes' current values as the values to apply.
    /// </summary>
    public abstract void Recapture();

    public abstract List<BotKeyframe> GetKeyframes();

    public virtual CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Animate;
    }

    public virtual bool EffectsSaveState()
    {
        return true;
    }
}
