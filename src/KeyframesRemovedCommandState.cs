using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for keyframes removed from one or more tracks, with the neighbours whose tangents
/// were rebalanced afterwards. Made after the removal; the lists may still grow (a drag gathers
/// the keyframes it covers).
/// </summary>
public class KeyframesRemovedCommandState : ICommandState
{
    public Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKeyframes;
    public List<KeyframeInsertionNeighbor> neighbors;

    /// <summary>
    /// When undone, the restored keyframes become the keyframe selection again.
    /// </summary>
    public bool selectOnRevert;

    /// <summary>
    /// Set when other keyframes may sit on the removed keyframes' frames by now: redo then removes
    /// only the exact instances, and undo puts each instance back in its slot instead of merging
    /// it into the keyframe there (which is moved away by the edits undone after this).
    /// </summary>
    public bool strictReferenceEquality = false;

    public KeyframesRemovedCommandState(Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKeyframes, List<KeyframeInsertionNeighbor> neighbors, bool selectOnRevert)
    {
        this.tracksToKeyframes = tracksToKeyframes ?? new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
        this.neighbors = neighbors ?? new List<KeyframeInsertionNeighbor>();
        this.selectOnRevert = selectOnRevert;
    }

    public bool ContainsKeyframe(BotKeyframe keyframe)
    {
        foreach (List<BotKeyframe> keyframes in tracksToKeyframes.Values)
        {
            if (keyframes.Contains(keyframe))
            {
                return true;
            }
        }
        return false;
    }

    public void Apply()
    {
        foreach (KeyValuePair<BotAnimationTrack, List<BotKeyframe>> entry in tracksToKeyframes)
        {
            if (entry.Value.Count > 0)
            {
                entry.Key.RemoveKeyframes(new List<BotKeyframe>(entry.Value), strictReferenceEquality);
            }
        }
        RestoreNeighbors(neighbors, true);
    }

    public void Revert()
    {
        List<ISelectable> restored = new List<ISelectable>();
        foreach (KeyValuePair<BotAnimationTrack, List<BotKeyframe>> entry in tracksToKeyframes)
        {
            if (entry.Value.Count == 0)
            {
                continue;
            }
            if (strictReferenceEquality)
            {
                foreach (BotKeyframe keyframe in entry.Value)
                {
                    entry.Key.KeyframeLookup[keyframe.Frame] = keyframe;
                }
                entry.Key.SetCacheDirty();
                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesAddedToTrack(entry.Key, new List<BotKeyframe>(entry.Value)));
            }
            else
            {
                entry.Key.AddKeyframes(new List<BotKeyframe>(entry.Value));
            }
            restored.AddRange(entry.Value);
        }
        RestoreNeighbors(neighbors, false);

        if (selectOnRevert && restored.Count > 0 && StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.KeyframeSelectionSet.SetSelection(restored);
        }
    }

    /// <summary>
    /// Puts back each neighbour's tangents from after the change (captured) or before it, and
    /// tells the views per track.
    /// </summary>
    public static void RestoreNeighbors(List<KeyframeInsertionNeighbor> neighbors, bool captured)
    {
        Dictionary<BotAnimationTrack, List<BotKeyframe>> changed = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
        foreach (KeyframeInsertionNeighbor neighbor in neighbors)
        {
            neighbor.Restore(captured);
            BotAnimationTrack track = neighbor.keyframe.animationTrack;
            if (!changed.ContainsKey(track))
            {
                changed.Add(track, new List<BotKeyframe>());
            }
            changed[track].Add(neighbor.keyframe);
        }
        foreach (KeyValuePair<BotAnimationTrack, List<BotKeyframe>> entry in changed)
        {
            EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(entry.Key, entry.Value, false));
        }
    }

    public bool IsEquivilent()
    {
        foreach (List<BotKeyframe> keyframes in tracksToKeyframes.Values)
        {
            if (keyframes.Count > 0)
            {
                return false;
            }
        }
        return true;
    }

    public CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Animate;
    }

    public string GetName()
    {
        return "Keyframes Removed";
    }

    public bool EffectsSaveState()
    {
        return true;
    }
}
