/*
 * Undo and redo state for giving several movement keyframes one handle type. It stores each
 * keyframe's previous type and its in and out tangents before and after the change. Apply and
 * Revert both go through Set, which writes the type and then any stored tangents before recaching
 * the auto bezier data. IsEquivilent reports the step as a no-op only when no keyframe's type or
 * tangents actually change.
 */
using System.Collections.Generic;
using CalveVan;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

/// <summary>
/// Undo step for one handle type given to several movement keyframes, with each keyframe's old
/// type and the in and out tangents before and after (tangents are reshaped by the change).
/// </summary>
public class KeyframeHandleTypeChangedCommandState : AnimationCommandState
{
    public List<MovementKeyframe> keyframes;
    public Dictionary<MovementKeyframe, MovementKeyframe.KeyframeHandleType> oldHandleTypes;
    public MovementKeyframe.KeyframeHandleType newHandleType;
    public Dictionary<MovementKeyframe, List<Point>> oldTangents;
    public Dictionary<MovementKeyframe, List<Point>> newTangents;

    public KeyframeHandleTypeChangedCommandState(List<MovementKeyframe> keyframes, Dictionary<MovementKeyframe, MovementKeyframe.KeyframeHandleType> oldHandleTypes,
        MovementKeyframe.KeyframeHandleType newHandleType, Dictionary<MovementKeyframe, List<Point>> oldTangents, Dictionary<MovementKeyframe, List<Point>> newTangents)
    {
        // Null arguments become empty collections, so the later lookups never meet null.
        this.keyframes = keyframes ?? new List<MovementKeyframe>();
        this.oldHandleTypes = oldHandleTypes ?? new Dictionary<MovementKeyframe, MovementKeyframe.KeyframeHandleType>();
        this.newHandleType = newHandleType;
        this.oldTangents = oldTangents ?? new Dictionary<MovementKeyframe, List<Point>>();
        this.newTangents = newTangents ?? new Dictionary<MovementKeyframe, List<Point>>();
    }

    public override void Apply()
    {
        foreach (MovementKeyframe keyframe in keyframes)
        {
            Set(keyframe, newHandleType, newTangents);
        }
    }

    public override void Revert()
    {
        foreach (MovementKeyframe keyframe in keyframes)
        {
            // A keyframe with no stored old type keeps its current type. Only its tangents are
            // restored.
            Set(keyframe, oldHandleTypes.TryGetValue(keyframe, out MovementKeyframe.KeyframeHandleType oldType) ? oldType : keyframe.HandleType, oldTangents);
        }
    }

    /// <summary>
    /// The tangents are stored as { in, out }; the auto bezier length shares are recached from them.
    /// </summary>
    private static void Set(MovementKeyframe keyframe, MovementKeyframe.KeyframeHandleType handleType, Dictionary<MovementKeyframe, List<Point>> tangents)
    {
        keyframe.HandleType = handleType;
        // Tangents are written only when the keyframe has an entry of at least two points.
        // Otherwise the current tangents stay.
        if (tangents.TryGetValue(keyframe, out List<Point> inOut) && inOut.Count >= 2)
        {
            keyframe.InTangent = inOut[0];
            keyframe.OutTangent = inOut[1];
        }
        // The auto bezier data is recached even when no tangents were written, because the handle
        // type alone has changed.
        keyframe.CacheDesiredXForAutoBezier();
    }

    /// <summary>
    /// An empty keyframe list counts as equivalent. Any keyframe without a stored old type, or
    /// whose old type differs from the new one, makes the step a real change.
    /// </summary>
    public override bool IsEquivilent()
    {
        foreach (MovementKeyframe keyframe in keyframes)
        {
            if (!oldHandleTypes.TryGetValue(keyframe, out MovementKeyframe.KeyframeHandleType oldType) || oldType != newHandleType)
            {
                return false;
            }
            if (!SameTangents(keyframe))
            {
                return false;
            }
        }
        return true;
    }

    private bool SameTangents(MovementKeyframe keyframe)
    {
        oldTangents.TryGetValue(keyframe, out List<Point> oldInOut);
        newTangents.TryGetValue(keyframe, out List<Point> newInOut);
        if (oldInOut == null || newInOut == null)
        {
            // Tangents missing on both sides count as the same, while tangents missing on only one
            // side count as different.
            return oldInOut == newInOut;
        }
        if (oldInOut.Count != newInOut.Count)
        {
            return false;
        }
        for (int i = 0; i < oldInOut.Count; i++)
        {
            // Points are compared with object Equals, one by one, in the order { in, out }.
            if (!Equals(oldInOut[i], newInOut[i]))
            {
                return false;
            }
        }
        return true;
    }

    public override string GetName()
    {
        return "Keyframe Handle Type";
    }
}
