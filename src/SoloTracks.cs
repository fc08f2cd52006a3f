/*
 * Keeps the list of soloed tracks and announces each change. The add, remove, clear and
 * set-from-selection methods each work out which tracks actually entered or left the list, then
 * update it. They pass both lists to SendChanged, which sends one
 * UIEvent_SoloTrackSelectionChanged carrying a copy of the new list, or sends nothing when nothing
 * changed.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// The tracks singled out for viewing in the keyframe views. Every change is announced with
/// the tracks added, removed and now soloed.
/// </summary>
public class SoloTracks
{
    /// <summary>
    /// This field is public, and SetSoloedTracksToCurrentTrackSelection replaces the list object
    /// outright, so a reference taken before that call goes stale.
    /// </summary>
    public List<BotAnimationTrack> soloedTracks = new List<BotAnimationTrack>();

    public void AddSoloTracks(List<BotAnimationTrack> tracks)
    {
        List<BotAnimationTrack> added = new List<BotAnimationTrack>();
        foreach (BotAnimationTrack track in tracks)
        {
            // Nulls and tracks that are already soloed are skipped, so the list holds no
            // duplicates and repeats are not reported as added.
            if (track != null && !soloedTracks.Contains(track))
            {
                soloedTracks.Add(track);
                added.Add(track);
            }
        }
        SendChanged(added, new List<BotAnimationTrack>());
    }

    public void RemoveSoloTracks(List<BotAnimationTrack> tracks)
    {
        List<BotAnimationTrack> removed = new List<BotAnimationTrack>();
        foreach (BotAnimationTrack track in tracks)
        {
            // Remove returns false for a track that is not soloed, so only tracks that were really
            // removed get reported.
            if (soloedTracks.Remove(track))
            {
                removed.Add(track);
            }
        }
        SendChanged(new List<BotAnimationTrack>(), removed);
    }

    public void Clear()
    {
        // The list is copied before it is cleared, because the event has to name the tracks that
        // were dropped.
        List<BotAnimationTrack> removed = new List<BotAnimationTrack>(soloedTracks);
        soloedTracks.Clear();
        SendChanged(new List<BotAnimationTrack>(), removed);
    }

    /// <summary>
    /// The soloed tracks become exactly the tracks selected in the track list.
    /// </summary>
    public void SetSoloedTracksToCurrentTrackSelection()
    {
        List<BotAnimationTrack> selected = new List<BotAnimationTrack>();
        foreach (ISelectable selectable in StudioSelectionManager.Instance.AnimationTrackSelectionSet.CurrentSelection)
        {
            // Selectables that are not tracks are ignored and duplicates are dropped, while
            // selection order is kept.
            if (selectable is BotAnimationTrack track && !selected.Contains(track))
            {
                selected.Add(track);
            }
        }

        // Both differences are taken against the old list before it is replaced. For example, old
        // {A, B} with selection {B, C} gives removed {A} and added {C}.
        List<BotAnimationTrack> removed = soloedTracks.FindAll(track => !selected.Contains(track));
        List<BotAnimationTrack> added = selected.FindAll(track => !soloedTracks.Contains(track));
        soloedTracks = selected;
        SendChanged(added, removed);
    }

    private void SendChanged(List<BotAnimationTrack> added, List<BotAnimationTrack> removed)
    {
        if (added.Count == 0 && removed.Count == 0)
        {
            return;
        }
        // Without an EventsManager the list still changes, but no event is sent.
        if (EventsManager.Instance != null)
        {
            // A copy is sent so that later changes to soloedTracks do not alter what listeners
            // received.
            EventsManager.Instance.SendEvent(new UIEvent_SoloTrackSelectionChanged(added, removed, new List<BotAnimationTrack>(soloedTracks)));
        }
    }
}
