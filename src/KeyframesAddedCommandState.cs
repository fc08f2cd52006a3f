/*
 * Undo and redo state for keyframes added to tracks. It maps each track to its new keyframes and
 * keeps the neighbours whose tangents the insert reshaped. Apply puts the keyframes back and then
 * restores the neighbours with true. Revert removes the keyframes and then restores the neighbours
 * with false. Both directions share KeyframesRemovedCommandState.RestoreNeighbors.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for keyframes added to one or more tracks, with the neighbours whose tangents the
/// insert reshaped. Made after the keyframes were added.
/// </summary>
public class KeyframesAddedCommandState : ICommandState
{
    public Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKeyframes;
    public List<KeyframeInsertionNeighbor> neighbors;

    public KeyframesAddedCommandState(Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKeyframes, List<KeyframeInsertionNeighbor> neighbors)
    {
        // Null arguments become empty collections.
        this.tracksToKeyframes = tracksToKeyframes ?? new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
        this.neighbors = neighbors ?? new List<KeyframeInsertionNeighbor>();
    }

    public void Apply()
    {
        foreach (KeyValuePair<BotAnimationTrack, List<BotKeyframe>> entry in tracksToKeyframes)
        {
            // Each track gets a copy of the stored list, so the track's own handling cannot change
            // what this state holds.
            entry.Key.AddKeyframes(new List<BotKeyframe>(entry.Value));
        }
        // This runs after all keyframes are back on their tracks.
        KeyframesRemovedCommandState.RestoreNeighbors(neighbors, true);
    }

    public void Revert()
    {
        foreach (KeyValuePair<BotAnimationTrack, List<BotKeyframe>> entry in tracksToKeyframes)
        {
            // The keyframes are removed first, then the neighbours are restored with false.
            entry.Key.RemoveKeyframes(new List<BotKeyframe>(entry.Value), true);
        }
        KeyframesRemovedCommandState.RestoreNeighbors(neighbors, false);
    }

    /// <summary>
    /// Returns true only when no track has any keyframes, which includes an empty map.
    /// </summary>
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
        return "Keyframes Added";
    }

    public bool EffectsSaveState()
    {
        return true;
    }
}
