/*
 * Turns timeline targets into video playback. Each target names the keyframe under the playhead,
 * and the driver plays, pauses, rewinds or seeks the video effector to match, raising UI events
 * that pause or resume the video display. ExpressTarget and HandleStop update playingKeyframe and
 * a restart flag, then UpdatePlayStatus applies them, while ExpressScrub seeks directly. Every
 * entry point except HandleMute does nothing while the effector has an error.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class BotVideoAnimatableDriver : BotMediaAnimatableDriver
{
    /// <summary>
    /// Set when playback moves straight from one keyframe to another; the next UpdatePlayStatus
    /// rewinds to 0 and clears it.
    /// </summary>
    private bool keyframeReset = false;

    public BotVideoAnimatableDriver(BotMediaEffector mediaEffector) : base(mediaEffector)
    {
    }

    /// <summary>
    /// Expects a MediaDriverTarget. Without a keyframe at the scrub point, the video rewinds to 0
    /// before the display pauses; with one, the display resumes and the video seeks to the target's
    /// timeFromStart.
    /// </summary>
    public void ExpressScrub(IAnimatableDriverTarget driverTarget)
    {
        if (botMediaEffector.hasError) { return; }

        MediaDriverTarget mediaDriverTarget = driverTarget as MediaDriverTarget;

        if (mediaDriverTarget.parentKeyframe == null)
        {
            // pre set to 0 so we stop any remnant audio
            botMediaEffector.SetPlaybackOffsetFromStart(0);

            EventsManager.Instance.SendEvent(new UIEvent_VideoEffectorPauseDisplay(botMediaEffector as BotVideoEffector));
        }
        else
        {
            EventsManager.Instance.SendEvent(new UIEvent_VideoEffectorResumeDisplay(botMediaEffector as BotVideoEffector));
            botMediaEffector.SetPlaybackOffsetFromStart(mediaDriverTarget.timeFromStart);
        }
    }

    public override void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        if (botMediaEffector.hasError) { return; }

        MediaDriverTarget mediaDriverTarget = driverTarget as MediaDriverTarget;

        // Only a change of keyframe acts; repeating the same keyframe leaves running playback
        // untouched.
        if (mediaDriverTarget.parentKeyframe != playingKeyframe)
        {
            if (mediaDriverTarget.parentKeyframe != null && playingKeyframe != null)
            {
                // start over if we transition from keyframe to keyframe due to discrepancies in timing values
                keyframeReset = true;
            }

            playingKeyframe = mediaDriverTarget.parentKeyframe;
            lastExpressedTarget = driverTarget;
            UpdatePlayStatus();
        }
    }


    /// <summary>
    /// Forwards to the video player, so the effector must be a BotVideoEffector with videoPlayback
    /// set.
    /// </summary>
    public override void HandleMute(bool muted)
    {
        (botMediaEffector as BotVideoEffector).videoPlayback.SetMuted(muted);
    }


    public override void HandleStop()
    {
        if (botMediaEffector.hasError) { return; }

        // Clearing the keyframe makes UpdatePlayStatus pause a playing video.
        playingKeyframe = null;
        keyframeReset = false;
        // pause/stop not happening here, Animation Player is paused if stop called
        UpdatePlayStatus();
    }

    public override void UpdatePlayStatus()
    {
        if (botMediaEffector.hasError) { return; }

        if ((botMediaEffector as BotVideoEffector).videoPlayback != null)
        {
            // Branches are tried in order. A playing video with no keyframe is paused, and the
            // display is paused only while the animation player runs. Otherwise a pending reset
            // rewinds to 0 without calling Play in this pass. Otherwise a keyframe with a stopped
            // video resumes the display and plays.
            if (botMediaEffector.IsPlaying() && playingKeyframe == null)
            {
                // see if we need to open the UI, else we're paused on scrub
                if (AnimationManager.Instance.animationPlayer.Playing)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_VideoEffectorPauseDisplay(botMediaEffector as BotVideoEffector));
                }

                botMediaEffector.Pause();
            }
            else if (keyframeReset)
            {
                botMediaEffector.SetPlaybackOffsetFromStart(0);
                keyframeReset = false;
            }
            else if (playingKeyframe != null && !botMediaEffector.IsPlaying())
            {
                EventsManager.Instance.SendEvent(new UIEvent_VideoEffectorResumeDisplay(botMediaEffector as BotVideoEffector));
                botMediaEffector.Play();
            }
        }
    }
}
