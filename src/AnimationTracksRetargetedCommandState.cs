/*
 * Stores, per track, the animatable it drove before and after a retarget. Apply and Revert write
 * one of the two maps back onto the tracks and mark each touched track's cache dirty. Null maps
 * become empty.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

/// <summary>
/// Undo step for tracks moved to drive another animatable. Made after the reassignment, with the
/// animatable each track had before and has now.
/// </summary>
public class AnimationTracksRetargetedCommandState : AnimationCommandState
{
    public Dictionary<BotAnimationTrack, IAnimatable> oldTargets;
    public Dictionary<BotAnimationTrack, IAnimatable> newTargets;

    public AnimationTracksRetargetedCommandState(Dictionary<BotAnimationTrack, IAnimatable> oldTargets, Dictionary<BotAnimationTrack, IAnimatable> newTargets)
    {
        this.oldTargets = oldTargets ?? new Dictionary<BotAnimationTrack, IAnimatable>();
        this.newTargets = newTargets ?? new Dictionary<BotAnimationTrack, IAnimatable>();
    }

    public override void Apply()
    {
        SetTargets(newTargets);
    }

    public override void Revert()
    {
        SetTargets(oldTargets);
    }

    private static void SetTargets(Dictionary<BotAnimationTrack, IAnimatable> targets)
    {
        foreach (KeyValuePair<BotAnimationTrack, IAnimatable> entry in targets)
        {
            entry.Key.animatable = entry.Value;
            // Every reassigned track has its cache marked dirty.
            entry.Key.SetCacheDirty();
        }
    }

    public override bool IsEquivilent()
    {
        // True when every track in newTargets had the same animatable, by reference, in
        // oldTargets. Tracks only in oldTargets are not checked, and an empty newTargets gives
        // true.
        foreach (KeyValuePair<BotAnimationTrack, IAnimatable> entry in newTargets)
        {
            if (!oldTargets.TryGetValue(entry.Key, out IAnimatable oldTarget) || oldTarget != entry.Value)
            {
                return false;
            }
        }
        return true;
    }

    public override string GetName()
    {
        return "Animation Tracks Retargeted";
    }
}
