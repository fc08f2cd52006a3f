using CalveVan;
using JalveVio.Bottango.Articulation;

/// <summary>
/// A movement keyframe next to an inserted or removed keyframe, whose tangents the insert or
/// removal rewrites. Made before the change (old tangents); Capture stores the tangents after it,
/// so undo and redo can put either back.
/// </summary>
public class KeyframeInsertionNeighbor
{
    public MovementKeyframe keyframe;

    public Point oldInTangent;
    public Point oldOutTangent;
    public MovementKeyframe.KeyframeHandleType oldHandleType;

    public Point newInTangent;
    public Point newOutTangent;
    public MovementKeyframe.KeyframeHandleType newHandleType;

    public KeyframeInsertionNeighbor(MovementKeyframe keyframe)
    {
        this.keyframe = keyframe;
        oldInTangent = keyframe.InTangent;
        oldOutTangent = keyframe.OutTangent;
        oldHandleType = keyframe.HandleType;
        Capture();
    }

    public void Capture()
    {
        newInTangent = keyframe.InTangent;
        newOutTangent = keyframe.OutTangent;
        newHandleType = keyframe.HandleType;
    }

    /// <summary>
    /// Puts back the tangents from after the change (true) or from before it (false).
    /// </summary>
    public void Restore(bool captured)
    {
        keyframe.HandleType = captured ? newHandleType : oldHandleType;
        keyframe.InTangent = captured ? newInTangent : oldInTangent;
        keyframe.OutTangent = captured ? newOutTangent : oldOutTangent;
        keyframe.CacheDesiredXForAutoBezier();
    }
}
