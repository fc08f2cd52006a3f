/*
 * Holds the markers removed from a clip and from each track so the deletion can be redone or
 * undone. Apply deletes them again; Revert restores them and re-sorts each owner's markers. A step
 * holding no markers counts as no change.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

/// <summary>
/// Undo step for markers deleted from tracks and from a clip. Made after the deletion; the lists
/// may still change while a drag hides and restores markers.
/// </summary>
public class AnimationMarkersDeletedCommandState : AnimationCommandState
{
    public Dictionary<BotAnimationTrack, List<AnimationMarker>> tracksToMarkers;
    public List<AnimationMarker> clipMarkers;
    public BotAnimationClip clip;

    public AnimationMarkersDeletedCommandState(Dictionary<BotAnimationTrack, List<AnimationMarker>> tracksToMarkers, List<AnimationMarker> clipMarkers, BotAnimationClip clip)
    {
        // Null arguments become empty collections, so the methods below need no null checks on
        // them.
        this.tracksToMarkers = tracksToMarkers ?? new Dictionary<BotAnimationTrack, List<AnimationMarker>>();
        this.clipMarkers = clipMarkers ?? new List<AnimationMarker>();
        this.clip = clip;
    }

    public override void Apply()
    {
        // With no clip, the clip markers are skipped.
        if (clipMarkers.Count > 0 && clip != null)
        {
            // A copy is passed so that whatever the clip does with its argument leaves this step's
            // list intact for the next Apply or Revert.
            clip.DeleteMarkers(new List<AnimationMarker>(clipMarkers));
        }
        foreach (KeyValuePair<BotAnimationTrack, List<AnimationMarker>> entry in tracksToMarkers)
        {
            if (entry.Value.Count > 0)
            {
                entry.Key.DeleteMarkers(new List<AnimationMarker>(entry.Value));
            }
        }
    }

    public override void Revert()
    {
        if (clipMarkers.Count > 0 && clip != null)
        {
            clip.RestoreMarkers(new List<AnimationMarker>(clipMarkers));
            // Sorting after the restore puts the clip's markers back in order, whatever order
            // RestoreMarkers leaves them in.
            clip.SortMarkers();
        }
        foreach (KeyValuePair<BotAnimationTrack, List<AnimationMarker>> entry in tracksToMarkers)
        {
            if (entry.Value.Count > 0)
            {
                entry.Key.RestoreMarkers(new List<AnimationMarker>(entry.Value));
                entry.Key.SortMarkers();
            }
        }
    }

    public override bool IsEquivilent()
    {
        // True only when neither the clip nor any track list holds a marker.
        if (clipMarkers.Count > 0)
        {
            return false;
        }
        foreach (List<AnimationMarker> markers in tracksToMarkers.Values)
        {
            if (markers.Count > 0)
            {
                return false;
            }
        }
        return true;
    }

    public override string GetName()
    {
        return "Animation Markers Deleted";
    }
}
