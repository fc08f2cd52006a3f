/*
 * Records one trigger keyframe's frame before and after an edit so the edit can be undone and
 * redone. The constructor stores the current frame as both the old and the new frame. Recapture
 * must be called after the move to record where the keyframe ended up. Apply and Revert move the
 * keyframe through its track only when it is not already on the target frame.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Undo step for moving one trigger keyframe to another frame.
/// </summary>
public class TriggerKeyframeEditedCommandState : KeyframeEditedCommandState
{
    public TriggerKeyframe keyframe;

    public int oldFrame;
    public int newFrame;

    public TriggerKeyframeEditedCommandState(TriggerKeyframe keyframe)
    {
        this.keyframe = keyframe;
        oldFrame = keyframe.Frame;
        Recapture();
    }

    public override void Recapture()
    {
        newFrame = keyframe.Frame;
    }

    public override void Apply()
    {
        Set(newFrame);
    }

    public override void Revert()
    {
        Set(oldFrame);
    }

    private void Set(int frame)
    {
        if (keyframe.Frame != frame)
        {
            keyframe.animationTrack.MoveKeyframe(keyframe, frame);
        }
    }

    public override bool IsEquivilent()
    {
        // True when the keyframe ended on the frame it started from, so the edit changed nothing.
        return oldFrame == newFrame;
    }

    public override List<BotKeyframe> GetKeyframes()
    {
        return new List<BotKeyframe>() { keyframe };
    }

    public override string GetName()
    {
        return "Trigger Keyframe Edited";
    }
}
