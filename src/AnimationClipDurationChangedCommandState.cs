using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for the selected clip's length. The keyframes trimmed by a shortening are a separate
/// KeyframesRemovedCommandState in the same step. When the play range reached the clip end, its
/// end follows the length both ways.
/// </summary>
public class AnimationClipDurationChangedCommandState : AnimationCommandState
{
    public BotAnimationClip clip;
    public int oldDuration;
    public int newDuration;
    public bool playRangeMatchesDuration;

    public AnimationClipDurationChangedCommandState(int oldDuration, int newDuration, bool playRangeMatchesDuration)
    {
        clip = AnimationManager.Instance.selectedAnimationClip;
        this.oldDuration = oldDuration;
        this.newDuration = newDuration;
        this.playRangeMatchesDuration = playRangeMatchesDuration;
    }

    public override void Apply()
    {
        SetDuration(newDuration);
    }

    public override void Revert()
    {
        SetDuration(oldDuration);
    }

    private void SetDuration(int duration)
    {
        clip.ChangeDuration(duration);
        if (playRangeMatchesDuration)
        {
            clip.workAreaEnd = clip.durationInFrames;
        }

        if (clip != AnimationManager.Instance.selectedAnimationClip)
        {
            return;
        }

        if (playRangeMatchesDuration)
        {
            EventsManager.Instance.SendEvent(new UIEvent_AnimtionViewPlayRangeChanged());
        }
        // A playhead left past the new end is moved to the last frame.
        if (AnimationManager.Instance.SelectedFrame > clip.durationInFrames)
        {
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(clip.durationInFrames, true));
        }
    }

    public override bool IsEquivilent()
    {
        return oldDuration == newDuration;
    }

    public override string GetName()
    {
        return "Animation Clip Duration";
    }
}
