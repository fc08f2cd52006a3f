/*
 * Keeps one view for each clip-level marker of the selected animation clip. Each view is cloned
 * from a template under the template's parent and placed horizontally by its frame through
 * timeStampView. On events, a clip reset destroys every view, readiness to draw rebuilds the views
 * from the selected clip, and added or removed events create or destroy single views. Zoom,
 * view-mode, marker-change and undo events reposition all of them. spawnedMarkers is the only
 * record of the views, so every creation and destruction goes through it.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;

public class ClipAnimationMarkers : MonoBehaviour, IEventResponder
{
    [SerializeField]
    private AnimationMarkerView animationMarkerViewTemplate;
    [SerializeField]
    private TimeStampView timeStampView;
    [SerializeField]
    private AnimationPanel animationPanel;

    private List<AnimationMarkerView> spawnedMarkers = new List<AnimationMarkerView>();

    public void Start()
    {
        EventsManager.Instance.RegisterResponder(this, true);
        // Views for markers already on the selected clip are built once at start; later markers
        // arrive through events.
        foreach (AnimationMarker marker in AnimationManager.Instance.selectedAnimationClip.markers)
        {
            AddMarker(marker);
        }
    }

    public void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_ResetForAnimationClip resetEvent:
                // The ready case adds every marker without checking spawnedMarkers, so a reset has
                // to clear the views first or they would be duplicated.
                Clear();
                return;
            case UIEvent_ReadyToDrawBotAnimationClip readyEvent:
                foreach (AnimationMarker marker in AnimationManager.Instance.selectedAnimationClip.markers)
                {
                    AddMarker(marker);
                }
                break;
            case UIEvent_AnimationMarkersAdded addEvent:
                foreach (AnimationMarker marker in addEvent.markers)
                {
                    // Markers that have a parent track get no view here; only clip-level markers
                    // do.
                    if (marker.parentTrack == null)
                    {
                        AddMarker(marker);
                    }
                }
                break;
            case UIEvent_AnimationMarkersRemoved removeEvent:
                foreach (AnimationMarker marker in removeEvent.markers)
                {
                    AnimationMarkerView markerView = GetViewForMarker(marker);
                    // Markers with no view here, such as track markers, are skipped.
                    if (markerView != null)
                    {
                        Destroy(markerView.gameObject);
                        // Removing from spawnedMarkers is allowed here because the loop walks the
                        // event's list, not spawnedMarkers.
                        spawnedMarkers.Remove(markerView);
                    }
                }
                break;
            case UIEvent_AnimationTimeFrameZoomChanged zoomChangedEvent:
            case UIEvent_AnimationViewEnteredGraph viewChangedEvent:
            case UIEvent_AnimationViewEnteredDope viewChangedEvent2:
            case UIEvent_AnimationViewEnteredSimulate viewChangedEvent3:
                UpdateAllMarkerPositions();
                break;
            // Only changes with no track reposition views, matching the clip-level markers kept
            // here.
            case UIEvent_AnimationMarkersChanged changedEvent when changedEvent.animationTrack == null:
                UpdateAllMarkerPositions();
                break;
            case UIEvent_UndoStackChanged undoEvent when StudioUndo.CommandStateIsOrContainsType<AnimationMakerEditedCommandState>(undoEvent.commandState) && undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added:
                UpdateAllMarkerPositions();
                break;
        }
    }

    private void Clear()
    {
        foreach (AnimationMarkerView markerToDestroy in spawnedMarkers)
        {
            Destroy(markerToDestroy.gameObject);
        }
        // Destroy is deferred by Unity to the end of the frame, so the old views leave the scene
        // after this returns, while the list is replaced at once.
        spawnedMarkers = new List<AnimationMarkerView>();
    }

    private void AddMarker(AnimationMarker marker)
    {
        // The clone copies the template's active state, so it is activated explicitly before use.
        GameObject newMarkerObject = Instantiate(animationMarkerViewTemplate, animationMarkerViewTemplate.transform.parent).gameObject;
        newMarkerObject.SetActive(true);
        AnimationMarkerView newMarkerView = newMarkerObject.GetComponent<AnimationMarkerView>();
        newMarkerView.Configure(marker);

        // The first X uses the frame alone with no Graph offset; the next UpdateAllMarkerPositions
        // call adds the offset when the graph view is active.
        spawnedMarkers.Add(newMarkerView);

        (newMarkerView.transform as RectTransform).anchoredPosition = new Vector2(timeStampView.GetRectTransformPositionFromFrame(marker.frame), 0);
    }

    private void UpdateAllMarkerPositions()
    {
        foreach (AnimationMarkerView markerView in spawnedMarkers)
        {
            // For example, a frame that maps to 120 puts the marker at 120 in dope view and at 175
            // in graph view.
            float newX = timeStampView.GetRectTransformPositionFromFrame(markerView.marker.frame);

            if (animationPanel.activeAnimationView == ActiveAnimationView.Graph) //graph timeline is 55px right of dope
                newX += 55;

            (markerView.transform as RectTransform).anchoredPosition = new Vector2(newX, 0);

            //track markers update in tandem with main markers so we can keep the shown order the same
            markerView.transform.SetSiblingIndex(AnimationManager.Instance.selectedAnimationClip.markers.IndexOf(markerView.marker));
        }
    }

    private AnimationMarkerView GetViewForMarker(AnimationMarker marker)
    {
        // Linear search by reference; returns null when no view holds the marker.
        foreach (AnimationMarkerView animationMarkerView in spawnedMarkers)
        {
            if (animationMarkerView.marker == marker)
            {
                return animationMarkerView;
            }
        }
        return null;
    }
}
