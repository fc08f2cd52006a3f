using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

/// <summary>
/// Undo step for a deleted clip. replacement is the default clip the deletion made because no
/// clip was left, or null; undo swaps it out for the deleted clip again. index is the clip's place
/// in the list before the deletion.
/// </summary>
public class AnimatonClipDeletedCommandState : AnimationCommandState
{
    public BotAnimationClip clip;
    public BotAnimationClip replacement;
    public int index;

    public AnimatonClipDeletedCommandState(BotAnimationClip clip, BotAnimationClip replacement, int index)
    {
        this.clip = clip;
        this.replacement = replacement;
        this.index = index;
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
    /// The clip comes back at its place in the list and is selected.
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
            AnimationManager.Instance.SetAnimationClipIndex(clip, index);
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
