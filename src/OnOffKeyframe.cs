/*
 * A keyframe holding one on/off state from its frame on. The state is serialized through the
 * private field, while changes through On mark the owning track's cache dirty.
 * ReplaceDataFromNewKeyframe copies another keyframe's state and frame into this one and returns
 * an undo state for the change.
 */
using System;
using JalveVio.Bottango.Articulation;
using Newtonsoft.Json;

/// <summary>
/// Switches an on/off event on or off from its frame until the next keyframe.
/// </summary>
[Serializable]
public class OnOffKeyframe : BotKeyframe
{
    /// <summary>
    /// The field is what gets serialized. The On property is marked JsonIgnore, so the state is not
    /// written twice.
    /// </summary>
    [JsonProperty]
    private bool on;

    [JsonIgnore]
    public bool On
    {
        get { return on; }
        set
        {
            on = value;
            // A keyframe not yet on a track can still be set, with no cache to mark.
            if (animationTrack != null)
            {
                animationTrack.SetCacheDirty();
            }
        }
    }

    /// <summary>
    /// Constructor required by JSON builder
    /// </summary>
    public OnOffKeyframe() { }

    public OnOffKeyframe(BotAnimationTrack animationTrack, int frame, bool on)
    {
        this.animationTrack = animationTrack;
        DirectSetFrame(frame);
        // Writing the field, not On, means construction never marks the track's cache dirty.
        this.on = on;
    }

    public override ICommandState ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe)
    {
        // The state is built before any change, so it captures the old frame and state.
        OnOffKeyframeEditedCommandState commandState = new OnOffKeyframeEditedCommandState(this);
        // The cast requires the other keyframe to be an OnOffKeyframe.
        On = ((OnOffKeyframe)botKeyframe).On;
        animationTrack.MoveKeyframe(this, botKeyframe.Frame);
        // Recapture runs after both the state copy and the move, so the returned state holds the
        // result.
        commandState.Recapture();
        return commandState;
    }

    public override BotKeyframe CreateClone(BotAnimationTrack parentTrack)
    {
        return new OnOffKeyframe(parentTrack, Frame, on);
    }
}
