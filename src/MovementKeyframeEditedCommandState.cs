/*
 * Undo and redo state for one movement keyframe's frame, movement, in and out tangents, and handle
 * type. Apply and Revert both go through Set with the new or the old values.
 */
using System.Collections.Generic;
using CalveVan;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Undo step for one movement keyframe's frame, movement, tangents and handle type.
/// </summary>
public class MovementKeyframeEditedCommandState : KeyframeEditedCommandState
{
    public MovementKeyframe keyframe;

    /// <summary>
    /// These old values come from the keyframe when the state is built.
    /// </summary>
    public int oldFrame;
    public float oldMovement;
    public Point oldInTangent;
    public Point oldOutTangent;
    public MovementKeyframe.KeyframeHandleType oldHandleType;

    /// <summary>
    /// These new values come from Recapture or are set directly.
    /// </summary>
    public int newFrame;
    public float newMovement;
    public Point newInTangent;
    public Point newOutTangent;
    public MovementKeyframe.KeyframeHandleType newHandleType;

    /// <summary>
    /// Both old and new values start as the keyframe's current ones; Recapture (or setting the
    /// new fields) records the change.
    /// </summary>
    public MovementKeyframeEditedCommandState(MovementKeyframe keyframe)
    {
        this.keyframe = keyframe;
        oldFrame = keyframe.Frame;
        oldMovement = keyframe.Movement;
        oldInTangent = keyframe.InTangent;
        oldOutTangent = keyframe.OutTangent;
        oldHandleType = keyframe.HandleType;
        Recapture();
    }

    public override void Recapture()
    {
        newFrame = keyframe.Frame;
        newMovement = keyframe.Movement;
        newInTangent = keyframe.InTangent;
        newOutTangent = keyframe.OutTangent;
        newHandleType = keyframe.HandleType;
    }

    public override void Apply()
    {
        Set(newFrame, newMovement, newInTangent, newOutTangent, newHandleType);
    }

    public override void Revert()
    {
        Set(oldFrame, oldMovement, oldInTangent, oldOutTangent, oldHandleType);
    }

    private void Set(int frame, float movement, Point inTangent, Point outTangent, MovementKeyframe.KeyframeHandleType handleType)
    {
        // The handle type, movement and tangents are written first. The frame move comes last and
        // happens only when the frame changes.
        keyframe.HandleType = handleType;
        keyframe.Movement = movement;
        keyframe.InTangent = inTangent;
        keyframe.OutTangent = outTangent;
        if (keyframe.Frame != frame)
        {
            keyframe.animationTrack.MoveKeyframe(keyframe, frame);
        }
    }

    public override bool IsEquivilent()
    {
        // The movements are compared with exact float equality, and the tangents with object
        // Equals.
        return oldFrame == newFrame
            && oldMovement == newMovement
            && Equals(oldInTangent, newInTangent)
            && Equals(oldOutTangent, newOutTangent)
            && oldHandleType == newHandleType;
    }

    public override List<BotKeyframe> GetKeyframes()
    {
        return new List<BotKeyframe>() { keyframe };
    }

    public override string GetName()
    {
        return "Movement Keyframe Edited";
    }
}
