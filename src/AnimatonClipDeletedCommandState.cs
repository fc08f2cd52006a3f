using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

/// <summary>
/// Undo step for a deleted clip. replacement is the default clip the deletion made because no
/// clip was left, or null; undo swaps it out for the deleted clip again.
/// </summary>
public class AnimatonClipDeletedCommandState : AnimationCommandState
{
    public BotAnimationClip clip;
    public BotAnimationClip replacement;

    public AnimatonClipDeletedCommandState(BotAnimationClip clip, BotAnimationClip replacement)
    {
        this.clip = clip;
        this.replacement = replacement;
    }

    public override void Apply()
    {
        if (replacement != null)
        {
            AnimationManager.Instance.DeleteAnimationClip(clip, replacement);
        }
        else
        {
            AnimationManager.Instance.DeleteAnimationClip(clip);
        }
    }

    /// <summary>
    /// The clip comes back at the end of the list and is selected.
    /// </summary>
    public override void Revert()
    {
        if (replacement != null)
        {
            AnimationManager.Instance.DeleteAnimationClip(replacement, clip);
        }
        else
        {
            AnimationManager.Instance.AddAnimationClip(clip);
        }
    }

    public override bool IsEquivilent()
    {
        return clip == null;
    }

    public override string GetName()
    {
        return "Animation Clip Deleted";
    }
}
