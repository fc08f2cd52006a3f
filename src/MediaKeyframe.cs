using System;
using Newtonsoft.Json;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Starts one play of its track's media at its frame; length is the media's length in ms when the
/// keyframe was made or last updated.
/// </summary>
[Serializable]
public class MediaKeyframe : BotKeyframe
{
    [JsonProperty]
    public long length;

    /// <summary>
    /// Constructor required by JSON builder
    /// </summary>
    public MediaKeyframe() { }

    public MediaKeyframe(BotAnimationTrack animationTrack, int frame, long length)
    {
        this.animationTrack = animationTrack;
        DirectSetFrame(frame);
        this.length = length;
    }

    /// <summary>
    /// Takes the current length of the track's media, after the media was reloaded or relinked.
    /// </summary>
    public void UpdateLength()
    {
        if (animationTrack != null && animationTrack.animatable is BotMediaEffector)
        {
            length = (animationTrack.animatable as BotMediaEffector).lengthInMS;
            animationTrack.SetCacheDirty();
        }
    }

    public override ICommandState ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe)
    {
        MediaKeyframeEditedCommandState commandState = new MediaKeyframeEditedCommandState(this);
        length = ((MediaKeyframe)botKeyframe).length;
        animationTrack.MoveKeyframe(this, botKeyframe.Frame);
        commandState.Recapture();
        return commandState;
    }

    public override BotKeyframe CreateClone(BotAnimationTrack parentTrack)
    {
        return new MediaKeyframe(parentTrack, Frame, length);
    }
}
