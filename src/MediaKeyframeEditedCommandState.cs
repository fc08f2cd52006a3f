/*
 * Undo and redo state for one media keyframe's frame and length. Old values are taken in the
 * constructor, and Recapture takes the new ones after the edit. Apply and Revert write one set or
 * the other.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Undo step for one media keyframe's frame and length.
/// </summary>
public class MediaKeyframeEditedCommandState : KeyframeEditedCommandState
{
    public MediaKeyframe keyframe;

    public int oldFrame;
    public long oldLength;
    public int newFrame;
    public long newLength;

    public MediaKeyframeEditedCommandState(MediaKeyframe keyframe)
    {
        this.keyframe = keyframe;
        oldFrame = keyframe.Frame;
        oldLength = keyframe.length;
        // Right after construction, old and new values match, so the state is equivalent until
        // Recapture runs after an edit.
        Recapture();
    }

    public override void Recapture()
    {
        newFrame = keyframe.Frame;
        newLength = keyframe.length;
    }

    public override void Apply()
    {
        Set(newFrame, newLength);
    }

    public override void Revert()
    {
        Set(oldFrame, oldLength);
    }

    private void Set(int frame, long length)
    {
        // The length is written before any move, and the cache is marked dirty every time, even
        // when only the length changed.
        keyframe.length = length;
        // The keyframe is moved only when its frame differs, which avoids a move to the same
        // frame.
        if (keyframe.Frame != frame)
        {
            keyframe.animationTrack.MoveKeyframe(keyframe, frame);
        }
        keyframe.animationTrack.SetCacheDirty();
    }

    public override bool IsEquivilent()
    {
        return oldFrame == newFrame && oldLength == newLength;
    }

    public override List<BotKeyframe> GetKeyframes()
    {
        return new List<BotKeyframe>() { keyframe };
    }

    public override string GetName()
    {
        return "Media Keyframe Edited";
    }
}
