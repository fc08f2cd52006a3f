using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

/// <summary>
/// Undo step for a clip moved in the clip list. The list view resyncs the row from the clip's
/// index after undo or redo.
/// </summary>
public class AnimatonClipIndexChangedCommandState : AnimationCommandState
{
    public BotAnimationClip clip;
    public int newIndex;
    public int oldIndex;

    public AnimatonClipIndexChangedCommandState(BotAnimationClip clip, int newIndex, int oldIndex)
    {
        this.clip = clip;
        this.newIndex = newIndex;
        this.oldIndex = oldIndex;
    }

    public override void Apply()
    {
        AnimationManager.Instance.SetAnimationClipIndex(clip, newIndex);
    }

    public override void Revert()
    {
        AnimationManager.Instance.SetAnimationClipIndex(clip, oldIndex);
    }

    public override bool IsEquivilent()
    {
        return newIndex == oldIndex;
    }

    public override string GetName()
    {
        return "Animation Clip Moved";
    }
}
