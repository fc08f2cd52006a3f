using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

/// <summary>
/// Undo step for a clip added to the project. Made after the clip was added. Undo deletes it; if
/// that leaves no clip, the default clip made in its place is kept so redo can swap them back.
/// </summary>
public class AnimatonClipCreatedCommandState : AnimationCommandState
{
    public BotAnimationClip clip;
    private BotAnimationClip replacement;

    public AnimatonClipCreatedCommandState(BotAnimationClip clip)
    {
        this.clip = clip;
    }

    public override void Apply()
    {
        if (replacement != null)
        {
            AnimationManager.Instance.DeleteAnimationClip(replacement, clip);
            replacement = null;
        }
        else
        {
            AnimationManager.Instance.AddAnimationClip(clip);
        }
    }

    public override void Revert()
    {
        replacement = AnimationManager.Instance.DeleteAnimationClip(clip);
    }

    public override bool IsEquivilent()
    {
        return clip == null;
    }

    public override string GetName()
    {
        return "Animation Clip Created";
    }
}
