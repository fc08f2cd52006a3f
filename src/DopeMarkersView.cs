/*
 * Keeps on-screen views for the animation markers of expanded tracks in step with the animation
 * data. It registers with EventsManager in Start, then clones one parent rect per track from a
 * template and one marker view per marker under it. Each marker's x comes from timeStampView for
 * its frame, and each parent's y comes from tracksView's offset for its track. HandleEvent picks a
 * branch by event type to spawn, destroy, reposition or show and hide these views. The three
 * collections below are the shared state that every branch reads and edits.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;

public class DopeMarkersView : MonoBehaviour, IEventResponder
{
    [SerializeField]
    private AnimationMarkerView animationMarkerViewTemplate;
    [SerializeField]
    private RectTransform trackParentTemplate;
    [SerializeField]
    private TimeStampView timeStampView;
    [SerializeField]
    private AnimationTracksView tracksView;

    /// <summary>
    /// One parent rect per track that has views. It is created by AddMarkers or by an expansion
    /// event for an empty track, dropped when the track is removed or collapsed, and reset by
    /// Clear.
    /// </summary>
    private Dictionary<BotAnimationTrack, RectTransform> spawnedTrackParents = new Dictionary<BotAnimationTrack, RectTransform>();
    /// <summary>
    /// The CanvasGroup of the same parent, keyed by the same track. Entries are added, removed and
    /// reset together with spawnedTrackParents so that mask-bound events can fade a whole track
    /// row.
    /// </summary>
    private Dictionary<BotAnimationTrack, CanvasGroup> spawnedTrackParentCanvasGroups = new Dictionary<BotAnimationTrack, CanvasGroup>();
    /// <summary>
    /// A flat list of marker views across all tracks. GetViewForMarker scans it linearly, so each
    /// lookup costs time in proportion to the total number of views.
    /// </summary>
    private List<AnimationMarkerView> spawnedMarkers = new List<AnimationMarkerView>();


    private const float yOffset = 0;
    /// <summary>
    /// The height given to the parent rect of a MediaAnimationTrack; that parent's background Image
    /// is also turned off.
    /// </summary>
    private const float ySizeMedia = 45;

    // Start is called before the first frame update
    public void Start()
    {
        // Passing true registers for events; OnDestroy passes false to unregister.
        EventsManager.Instance.RegisterResponder(this, true);

        // Spawns views for the tracks that are already expanded when the component starts, the
        // same work as the clip-ready branch.
        List<BotAnimationTrack> expandedTracks = tracksView.GetExpandedTracks();
        foreach (BotAnimationTrack track in expandedTracks)
        {
            AddMarkers(track.markers, tracksView.GetTrackLocalYOffset(track));
        }
    }

    public void OnEnable()
    {
    }

    public void OnDestroy()
    {
        // Skips unregistering when the manager instance is null, which avoids a null reference
        // during teardown.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        // Only the first branch whose type test matches runs for a given event.
        if (baseEvent is UIEvent_ResetForAnimationClip)
        {
            // A reset destroys every marker view and track parent before another clip is drawn.
            Clear();
        }
        else if (baseEvent is UIEvent_ReadyToDrawBotAnimationClip)
        {
            // Unlike the other add paths, this branch does not skip markers that already have a
            // view, so it relies on a reset having cleared the views first.
            List<BotAnimationTrack> expandedTracks = tracksView.GetExpandedTracks();
            foreach (BotAnimationTrack track in expandedTracks)
            {
                AddMarkers(track.markers, tracksView.GetTrackLocalYOffset(track));
            }
        }
        else if (baseEvent is UIEvent_AnimationMarkersAdded addedEvent)
        {
            // Groups the new markers by track so that AddMarkers runs once per track with that
            // track's offset. Markers with no parent track or with an existing view are skipped.
            // For example, markers A and B on T1 plus C on T2 give two calls.
            Dictionary<BotAnimationTrack, List<AnimationMarker>> spawnListing = new Dictionary<BotAnimationTrack, List<AnimationMarker>>();
            foreach (AnimationMarker marker in addedEvent.markers)
            {
                if (marker.parentTrack != null && GetViewForMarker(marker) == null)
                {
                    if (!spawnListing.ContainsKey(marker.parentTrack))
                    {
                        spawnListing.Add(marker.parentTrack, new List<AnimationMarker>());
                    }
                    spawnListing[marker.parentTrack].Add(marker);
                }
            }

            foreach (BotAnimationTrack track in spawnListing.Keys)
            {
                AddMarkers(spawnListing[track], tracksView.GetTrackLocalYOffset(track));
            }
        }
        else if (baseEvent is UIEvent_AnimationTracksRemoved tracksRemovedEvent)
        {
            // For each removed track, destroys its marker views, then its parent rect, then drops
            // its CanvasGroup entry.
            foreach (BotAnimationTrack track in tracksRemovedEvent.animationTracks)
            {
                foreach (AnimationMarker marker in track.markers)
                {
                    var markerView = GetViewForMarker(marker);
                    if (markerView != null)
                    {
                        Destroy(markerView.gameObject);
                        // Destroy takes effect at the end of the frame, so the view is removed
                        // from the list at once to keep GetViewForMarker from finding it again.
                        spawnedMarkers.Remove(markerView);
                    }
                }

                if (spawnedTrackParents.ContainsKey(track))
                {
                    Destroy(spawnedTrackParents[track].gameObject);
                    spawnedTrackParents.Remove(track);
                }
                if (spawnedTrackParentCanvasGroups.ContainsKey(track))
                {
                    spawnedTrackParentCanvasGroups.Remove(track);
                }
            }
        }
        else if (baseEvent is UIEvent_AnimationMarkersRemoved markersRemoveEvent)
        {
            // Markers without a view are ignored, and the track's parent rect stays in place even
            // when its last marker view is gone.
            foreach (AnimationMarker marker in markersRemoveEvent.markers)
            {
                var markerView = GetViewForMarker(marker);
                if (markerView != null)
                {
                    Destroy(markerView.gameObject);
                    spawnedMarkers.Remove(markerView);
                }
            }
        }
        else if (baseEvent is UIEvent_AnimationTimeFrameZoomChanged ||
            baseEvent is UIEvent_AnimationViewEnteredGraph ||
            baseEvent is UIEvent_AnimationViewEnteredDope ||
            baseEvent is UIEvent_AnimationViewEnteredSimulate)
        {
            // Zoom and view-mode changes can alter the frame-to-x mapping, so the x of every view
            // is recomputed.
            UpdateAllMarkerPositions();
        }
        else if (baseEvent is UIEvent_AnimationMarkersChanged markerChangedEvent)
        {
            // An event with no track moves nothing.
            if (markerChangedEvent.animationTrack != null)
            {
                UpdateTrackMarkerPositions(markerChangedEvent.animationTrack);
            }
        }
        else if (baseEvent is UIEvent_AnimationTrackExpansionChanged expansionEvent)
        {
            // There are three cases: expanded with markers, expanded with no markers, and
            // collapsed.
            if (expansionEvent.isExpanded && expansionEvent.targetTrack.markers.Count > 0) // track is expanded and has markers
            {
                // Only markers without a view are spawned, so a repeated expansion event adds no
                // duplicates.
                List<AnimationMarker> toAdd = new List<AnimationMarker>();
                foreach (AnimationMarker marker in expansionEvent.targetTrack.markers)
                {
                    if (GetViewForMarker(marker) == null)
                    {
                        toAdd.Add(marker);
                    }
                }
                AddMarkers(toAdd, tracksView.GetTrackLocalYOffset(expansionEvent.targetTrack));
            }
            else if (expansionEvent.isExpanded) // track is expanded with no markers
            {
                // Builds the same parent that AddMarkers would build, so an empty expanded track
                // still gets a row; an existing parent is left alone.
                if (!spawnedTrackParents.ContainsKey(expansionEvent.targetTrack))
                {
                    RectTransform trackParent = Instantiate(trackParentTemplate, trackParentTemplate.parent);
                    trackParent.gameObject.SetActive(true);
                    spawnedTrackParents.Add(expansionEvent.targetTrack, trackParent);
                    spawnedTrackParentCanvasGroups.Add(expansionEvent.targetTrack, trackParent.GetComponent<CanvasGroup>());

                    if (expansionEvent.targetTrack is MediaAnimationTrack)
                    {
                        trackParent.SetHeight(ySizeMedia);
                        trackParent.GetComponent<UnityEngine.UI.Image>().enabled = false;
                    }
                    trackParent.anchoredPosition = new Vector2(0, tracksView.GetTrackLocalYOffset(expansionEvent.targetTrack));
                }
            }
            else if (!expansionEvent.isExpanded)
            {
                // Collapsing destroys the track's marker views and its parent rect, leaving no
                // state for that track.
                foreach (AnimationMarker marker in expansionEvent.targetTrack.markers)
                {
                    var markerView = GetViewForMarker(marker);
                    if (markerView != null)
                    {
                        Destroy(markerView.gameObject);
                        spawnedMarkers.Remove(markerView);
                    }
                }

                if (spawnedTrackParents.ContainsKey(expansionEvent.targetTrack))
                {
                    Destroy(spawnedTrackParents[expansionEvent.targetTrack].gameObject);
                    spawnedTrackParents.Remove(expansionEvent.targetTrack);
                }
                if (spawnedTrackParentCanvasGroups.ContainsKey(expansionEvent.targetTrack))
                {
                    spawnedTrackParentCanvasGroups.Remove(expansionEvent.targetTrack);
                }
            }

            // After any expansion change, every remaining parent re-reads its y offset from
            // tracksView, not only the target track.
            UpdateAllParentPositions();
        }
        else if (baseEvent is UIEvent_UndoStackChanged stackChange)
        {
            // Only undo and redo of changes that include an edited-marker command move
            // markers here, since the marker frames may have been restored without a per-track
            // change event.
            if (StudioUndo.CommandStateIsOrContainsType<AnimationMakerEditedCommandState>(stackChange.commandState) &&
                stackChange.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
            {
                UpdateAllMarkerPositions();
            }
        }
        else if (baseEvent is UIEvent_TrackChangedInMaskBounds changeInBounds)
        {
            if (spawnedTrackParentCanvasGroups.ContainsKey(changeInBounds.track))
            {
                // A track outside the mask is hidden with alpha 0 and made non-interactable rather
                // than destroyed, so its views survive to reappear. Only tracks that have a parent
                // rect are affected.
                spawnedTrackParentCanvasGroups[changeInBounds.track].alpha = changeInBounds.inBounds ? 1 : 0;
                spawnedTrackParentCanvasGroups[changeInBounds.track].interactable = changeInBounds.inBounds;
            }
        }
    }

    /// <summary>
    /// Destroys every view and parent, then replaces the collections with new instances.
    /// </summary>
    private void Clear()
    {
        foreach (AnimationMarkerView markerView in spawnedMarkers)
        {
            Destroy(markerView.gameObject);
        }

        // The list is reassigned only after the loop has finished iterating it.
        spawnedMarkers = new List<AnimationMarkerView>();

        foreach (BotAnimationTrack track in spawnedTrackParents.Keys)
        {
            Destroy(spawnedTrackParents[track].gameObject);
        }
        spawnedTrackParents = new Dictionary<BotAnimationTrack, RectTransform>();
        spawnedTrackParentCanvasGroups = new Dictionary<BotAnimationTrack, CanvasGroup>();
    }

    /// <summary>
    /// Groups the markers by parentTrack, makes sure each track has a parent rect, then clones,
    /// configures and places one view per marker under that parent. A marker with a null
    /// parentTrack would make the dictionary throw, which is why the added-event path filters those
    /// out.
    /// </summary>
    private void AddMarkers(List<AnimationMarker> markers, float y)
    {
        Dictionary<BotAnimationTrack, List<AnimationMarker>> spawnListing = new Dictionary<BotAnimationTrack, List<AnimationMarker>>();
        foreach (AnimationMarker marker in markers)
        {
            if (!spawnListing.ContainsKey(marker.parentTrack))
            {
                spawnListing.Add(marker.parentTrack, new List<AnimationMarker>());
            }
            spawnListing[marker.parentTrack].Add(marker);
        }

        foreach (BotAnimationTrack track in spawnListing.Keys)
        {
            if (!spawnedTrackParents.ContainsKey(track))
            {
                // The clone inherits the template's active state, so it is activated explicitly.
                RectTransform trackParent = Instantiate(trackParentTemplate, trackParentTemplate.parent);
                trackParent.gameObject.SetActive(true);
                spawnedTrackParents.Add(track, trackParent);
                spawnedTrackParentCanvasGroups.Add(track, trackParent.GetComponent<CanvasGroup>());

                if (track is MediaAnimationTrack)
                {
                    trackParent.SetHeight(ySizeMedia);
                    trackParent.GetComponent<UnityEngine.UI.Image>().enabled = false;
                }
                trackParent.anchoredPosition = new Vector2(0, tracksView.GetTrackLocalYOffset(track));
            }

            foreach (AnimationMarker marker in spawnListing[track])
            {
                // The marker view is parented to its track's rect, so its anchored y stays 0 and
                // only its x encodes time.
                GameObject spawnedMarkerObject = Instantiate(animationMarkerViewTemplate.gameObject, spawnedTrackParents[track].transform);
                spawnedMarkerObject.SetActive(true);
                AnimationMarkerView spawnedMarker = spawnedMarkerObject.GetComponent<AnimationMarkerView>();

                spawnedMarker.Configure(marker);

                spawnedMarkers.Add(spawnedMarker);

                (spawnedMarker.transform as RectTransform).anchoredPosition = new Vector2(timeStampView.GetRectTransformPositionFromFrame(marker.frame), 0);
            }
        }
    }

    /// <summary>
    /// Moves only the views whose marker belongs to this track, and reorders them to match the
    /// track's marker list.
    /// </summary>
    private void UpdateTrackMarkerPositions(BotAnimationTrack track)
    {
        foreach (AnimationMarkerView markerView in spawnedMarkers)
        {
            if (markerView.marker.parentTrack == track)
            {
                float anchorX = timeStampView.GetRectTransformPositionFromFrame(markerView.marker.frame);
                (markerView.transform as RectTransform).anchoredPosition = new Vector2(anchorX, 0);
                // The sibling index follows the marker's index in its track's list, so a marker at
                // index 2 becomes the third child and draws after the first two.
                markerView.transform.SetSiblingIndex(markerView.marker.parentTrack.markers.IndexOf(markerView.marker));
            }
        }
    }

    /// <summary>
    /// Repositions every view and orders each one by its marker's index in the selected clip's
    /// marker list rather than in its track's list.
    /// </summary>
    private void UpdateAllMarkerPositions()
    {
        foreach (AnimationMarkerView markerView in spawnedMarkers)
        {
            float anchorX = timeStampView.GetRectTransformPositionFromFrame(markerView.marker.frame);
            (markerView.transform as RectTransform).anchoredPosition = new Vector2(anchorX, 0);
            markerView.transform.SetSiblingIndex(AnimationManager.Instance.selectedAnimationClip.markers.IndexOf(markerView.marker));
        }
    }

    /// <summary>
    /// Returns the first view whose marker matches by ==, or null when no view exists for that
    /// marker.
    /// </summary>
    private AnimationMarkerView GetViewForMarker(AnimationMarker marker)
    {
        foreach (AnimationMarkerView markerView in spawnedMarkers)
        {
            if (markerView.marker == marker)
            {
                return markerView;
            }
        }
        return null;
    }

    /// <summary>
    /// Re-reads each track's y offset from tracksView; the x of every parent stays at 0.
    /// </summary>
    private void UpdateAllParentPositions()
    {
        foreach (BotAnimationTrack track in spawnedTrackParents.Keys)
        {
            spawnedTrackParents[track].anchoredPosition = new Vector2(0, tracksView.GetTrackLocalYOffset(track));
        }
    }

}
