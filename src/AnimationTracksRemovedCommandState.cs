using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

/// <summary>
/// Undo step for tracks removed from their clip, with the index each had, so undo puts them back
/// in place. Made after the removal.
/// </summary>
public class AnimationTracksRemovedCommandState : AnimationCommandState
{
    public Dictionary<BotAnimationTrack, int> tracksAndIndexes;

    public AnimationTracksRemovedCommandState(Dictionary<BotAnimationTrack, int> tracksAndIndexes)
    {
        this.tracksAndIndexes = tracksAndIndexes ?? new Dictionary<BotAnimationTrack, int>();
    }

    public override void Apply()
    {
        RemoveTracks(tracksAndIndexes.Keys);
    }

    public override void Revert()
    {
        RestoreTracks(tracksAndIndexes);
    }

    public override bool IsEquivilent()
    {
        return tracksAndIndexes.Count == 0;
    }

    public override string GetName()
    {
        return "Animation Tracks Removed";
    }

    /// <summary>
    /// Tracks of the selected clip go through AnimationManager (selection, solo, events); tracks
    /// of another clip are only taken out of that clip.
    /// </summary>
    public static void RemoveTracks(IEnumerable<BotAnimationTrack> tracks)
    {
        BotAnimationClip selectedClip = AnimationManager.Instance.selectedAnimationClip;
        List<BotAnimationTrack> selectedClipTracks = new List<BotAnimationTrack>();
        foreach (BotAnimationTrack track in tracks)
        {
            if (track.parentClip == null || track.parentClip == selectedClip)
            {
                selectedClipTracks.Add(track);
            }
            else
            {
                track.parentClip.RemoveTracks(new List<BotAnimationTrack>() { track });
            }
        }

        if (selectedClipTracks.Count > 0)
        {
            AnimationManager.Instance.RemoveTracks(selectedClipTracks);
        }
    }

    /// <summary>
    /// Puts tracks back at their indexes, lowest first, so each index refers to the list as it was.
    /// A negative index appends the track.
    /// </summary>
    public static void RestoreTracks(Dictionary<BotAnimationTrack, int> tracksAndIndexes)
    {
        BotAnimationClip selectedClip = AnimationManager.Instance.selectedAnimationClip;
        foreach (KeyValuePair<BotAnimationTrack, int> entry in tracksAndIndexes.OrderBy(pair => pair.Value))
        {
            BotAnimationTrack track = entry.Key;
            int? index = entry.Value >= 0 ? entry.Value : (int?)null;
            if (track.parentClip == null || track.parentClip == selectedClip)
            {
                AnimationManager.Instance.AddTrack(track, index);
            }
            else if (track.parentClip.AddTrack(track) && index != null)
            {
                track.parentClip.ChangeTrackIndexes(new Dictionary<BotAnimationTrack, int>() { { track, (int)index } });
            }
        }
    }
}
