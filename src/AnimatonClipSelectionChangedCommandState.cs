using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

/// <summary>
/// Undo step for selecting another clip. Selection does not change the saved project.
/// </summary>
public class AnimatonClipSelectionChangedCommandState : AnimationCommandState
{
    public BotAnimationClip oldClip;
    public BotAnimationClip newClip;

    public AnimatonClipSelectionChangedCommandState(BotAnimationClip oldClip, BotAnimationClip newClip)
    {
        this.oldClip = oldClip;
        this.newClip = newClip;
    }

    public override void Apply()
    {
        Select(newClip);
    }

    public override void Revert()
    {
        Select(oldClip);
    }

    /// <summary>
    /// A clip no longer in the project is not selected.
    /// </summary>
    private static void Select(BotAnimationClip clip)
    {
        if (clip != null && AnimationManager.Instance.animationClips.Contains(clip))
        {
            AnimationManager.Instance.SelectAnimationClip(clip);
        }
    }

    public override bool IsEquivilent()
    {
        return oldClip == newClip;
    }

    public override string GetName()
    {
        return "Animation Clip Selected";
    }

    public override bool EffectsSaveState()
    {
        return false;
    }
}
