using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// A requested change of playback: which clip, which time and whether to play. Unset values keep
/// the current state. Runs on the main thread through Excecute.
/// </summary>
public class AnimationStateChangeRequest : IAPIRequestAction
{
    public BotAnimationClip targetClip;
    public long? targetTimeInMS;
    public bool shouldPlay;

    public void Excecute()
    {
        AnimationManager animationManager = AnimationManager.Instance;
        if (targetClip != null && targetClip != animationManager.selectedAnimationClip)
        {
            // Selecting a clip also moves to the time and starts play once it is there.
            animationManager.SelectAnimationClip(targetClip, targetTimeInMS, shouldPlay);
            return;
        }

        if (targetTimeInMS != null)
        {
            UIEvent_AttemptSetPlaytime setPlaytimeEvent = new UIEvent_AttemptSetPlaytime((long)targetTimeInMS, true);
            setPlaytimeEvent.playOnComplete = shouldPlay;
            setPlaytimeEvent.isAPICalled = true;
            EventsManager.Instance.SendEvent(setPlaytimeEvent);
        }
        else if (shouldPlay)
        {
            animationManager.animationPlayer.StartPlay();
        }
    }
}
