using System;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Fires its track's trigger event once, at its frame.
/// </summary>
[Serializable]
public class TriggerKeyframe : BotKeyframe
{
    /// <summary>
    /// Constructor required by JSON builder
    /// </summary>
    public TriggerKeyframe() { }

    public TriggerKeyframe(BotAnimationTrack animationTrack, int frame)
    {
        this.animationTrack = animationTrack;
        DirectSetFrame(frame);
    }

    public override ICommandState ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe)
    {
        TriggerKeyframeEditedCommandState commandState = new TriggerKeyframeEditedCommandState(this);
        animationTrack.MoveKeyframe(this, botKeyframe.Frame);
        commandState.Recapture();
        return commandState;
    }

    public override BotKeyframe CreateClone(BotAnimationTrack parentTrack)
    {
        return new TriggerKeyframe(parentTrack, Frame);
    }
}
