/*
 * Undo and redo state for one on/off keyframe's frame and state. The constructor takes the old
 * values, and Recapture takes the new ones after the edit. Apply and Revert write one set or the
 * other through Set.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Undo step for one on/off keyframe's frame and state.
/// </summary>
public class OnOffKeyframeEditedCommandState : KeyframeEditedCommandState
{
    public OnOffKeyframe keyframe;

    public int oldFrame;
    public bool oldOn;
    public int newFrame;
    public bool newOn;

    public OnOffKeyframeEditedCommandState(OnOffKeyframe keyframe)
    {
        this.keyframe = keyframe;
        oldFrame = keyframe.Frame;
        oldOn = keyframe.On;
        // Old and new values match until Recapture runs after the edit.
        Recapture();
    }

    public override void Recapture()
    {
        newFrame = keyframe.Frame;
        newOn = keyframe.On;
    }

    public override void Apply()
    {
        Set(newFrame, newOn);
    }

    public override void Revert()
    {
        Set(oldFrame, oldOn);
    }

    private void Set(int frame, bool on)
    {
        // The state is set through On, which marks the track's cache dirty. The frame move
        // follows, and only when the frame differs.
        keyframe.On = on;
        if (keyframe.Frame != frame)
        {
            keyframe.animationTrack.MoveKeyframe(keyframe, frame);
        }
    }

    public override bool IsEquivilent()
    {
        return oldFrame == newFrame && oldOn == newOn;
    }

    public override List<BotKeyframe> GetKeyframes()
    {
        return new List<BotKeyframe>() { keyframe };
    }

    public override string GetName()
    {
        return "On Off Keyframe Edited";
    }
}
