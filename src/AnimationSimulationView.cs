/*
 * Shows per-track simulation results for the selected animation clip and keeps them in step with
 * simulation and timeline events. Events arriving through HandleEvent drive the flow. A cleared
 * simulation destroys the spawned rows, a completed one clones the template once per joint track,
 * and progress updates move the slider. Expansion and zoom changes reposition rows and the
 * horizontal scroll. The spawned list is the state that building, clearing and repositioning
 * share, and the warnings are recomputed from the simulation manager's flags after each build or
 * clear.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JalveVio.Ixdevia.UI;

public class AnimationSimulationView : MonoBehaviour, IEventResponder {
    

    /// <summary>
    /// Shown when the simulation manager reports that no simulation can run; it takes priority over
    /// startSimulateWarning.
    /// </summary>
    [SerializeField] private GameObject cantSimulateWarning = default;
    [SerializeField] private GameObject startSimulateWarning = default;

    /// <summary>
    /// Kept inactive; BuildSimulationView enables it only while cloning so the clones come out
    /// active, and each clone is parented beside it.
    /// </summary>
    [SerializeField] private SimulationTrackView trackViewTemplate = default;
    [SerializeField] private AnimationTracksView tracksView = default;

    [SerializeField] private Slider progressSlider = default;

    [SerializeField] protected ScrollRect scrollRect = default;
    [SerializeField] protected JalveVio.Bottango.UI.TimeStampView timeStampView = default;

    /// <summary>
    /// Rows cloned by the last build. Clear destroys them and replaces the list, and
    /// UpdateTrackPositions walks it to realign the rows.
    /// </summary>
    private List<SimulationTrackView> spawnedTrackViews = new List<SimulationTrackView>();

    public void Awake() {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void OnDestroy() {
        if (EventsManager.Instance != null) {
            // The null check lets teardown proceed when the events manager instance is already
            // gone.
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent) {
        switch (baseEvent)
        {
            case UIEvent_SimulationCleared simulationCleared:
                Clear();
                UpdateWarningStatus();
                break;
            case UIEvent_SimulationComplete simulationComplete:
                BuildSimulationView();
                UpdateWarningStatus();
                break;
            case UIEvent_AnimationTrackExpansionChanged trackExpansionChanged:
                UpdateTrackPositions();
                break;
            case UIEvent_SimulationUpdated simulationUpdated:
                progressSlider.gameObject.SetActive(true);
                progressSlider.value = simulationUpdated.normalizedProgress;
                break;
            case UIEvent_AnimationTimeFrameZoomChanged frameWidthChanged:
                // When the scroll matchers have not finished, the scroll update waits for their
                // completion event. UpdateScrollPosition removes itself from that event, so the
                // deferred call runs once.
                if (ScrollListMatcherOrchestrator.instance.MatchersComplete) {
                    UpdateScrollPosition();
                } else {
                    ScrollListMatcherOrchestrator.OnAllMatchersComplete += UpdateScrollPosition;
                }
                break;
        }
    }

    public void HandleSetActive() {
        this.trackViewTemplate.gameObject.SetActive(false);
        UpdateWarningStatus();
        // Results from an earlier build no longer apply when the simulation is not ready, so those
        // rows are removed.
        if (!SimulationManager.Instance.SimulationReady) {
            Clear();
        }
    }
    public void HandleSetInactive() {
        
    }
    
    public void Simulate() {
        SimulationManager.Instance.BeginSimulation();
    }

    private void BuildSimulationView() {
        this.trackViewTemplate.gameObject.SetActive(true);
        // Only tracks whose animatable is an ArticulationJoint with an associated node get a row;
        // all other tracks are skipped.
        foreach (JalveVio.Bottango.Articulation.BotAnimationTrack track in JalveVio.Bottango.Articulation.AnimationManager.Instance.selectedAnimationClip.animationTracks) {
            if (track.animatable is ArticulationJoint) {
                ArticulationJoint joint = track.animatable as ArticulationJoint;
                if (joint.associatedNode != null) {

                    // The clone shares the template's parent and keeps its own x. Its y is set to
                    // the matching track's offset in the tracks view, so the row lines up with
                    // that track.
                    SimulationTrackView newView = Instantiate(this.trackViewTemplate, this.trackViewTemplate.transform.parent, true);
                    (newView.gameObject.transform as RectTransform).anchoredPosition = new Vector2((newView.gameObject.transform as RectTransform).anchoredPosition.x, this.tracksView.GetTrackLocalYOffset(track));
                    PhysicsChainNodeView nodeView = SimulationManager.Instance.GetNodeViewForArticulationJoint(joint);
                    // Clip length in seconds is the frame count over the frame rate; for example,
                    // 300 frames at 30 FPS gives 10 seconds.
                    float animationLengthInSeconds = (float)track.parentClip.durationInFrames / (float)track.parentClip.FPS;
                    newView.Configure(nodeView, animationLengthInSeconds, track);
                    spawnedTrackViews.Add(newView);
                }
            }
        }
        // The template is deactivated again so it never shows as a row of its own.
        this.trackViewTemplate.gameObject.SetActive(false);
    }

    private void UpdateWarningStatus() {
        // Both warnings are hidden first so that at most one is shown. The cannot-simulate case
        // returns early and leaves the progress slider as it was.
        this.cantSimulateWarning.SetActive(false);
        this.startSimulateWarning.SetActive(false);
        if (!SimulationManager.Instance.CouldSimulate) {
            this.cantSimulateWarning.SetActive(true);
            return;
        }
        if (!SimulationManager.Instance.SimulationReady) {
            this.startSimulateWarning.SetActive(true);
            this.progressSlider.gameObject.SetActive(false);
        }
    }

    private void Clear() {
        foreach (SimulationTrackView view in this.spawnedTrackViews) {
            Destroy(view.gameObject);
        }
        // A fresh list replaces the old one, so no destroyed views stay referenced.
        this.spawnedTrackViews = new List<SimulationTrackView>();
    }

    private void UpdateTrackPositions() {
        foreach (SimulationTrackView trackView in this.spawnedTrackViews) {
            (trackView.gameObject.transform as RectTransform).anchoredPosition = new Vector2((trackView.gameObject.transform as RectTransform).anchoredPosition.x, this.tracksView.GetTrackLocalYOffset(trackView.associatedAnimationTrack));
        }
    }


    /// <summary>
    /// Scrolls horizontally to the selected frame's normalized position while keeping y. It then
    /// unsubscribes from the completion event, forces the matchers to re-evaluate and realigns the
    /// rows against the updated layout.
    /// </summary>
    protected virtual void UpdateScrollPosition() {
        this.scrollRect.normalizedPosition = new Vector2(this.timeStampView.GetNormalizedPositionOfFrame(JalveVio.Bottango.Articulation.AnimationManager.Instance.SelectedFrame), this.scrollRect.normalizedPosition.y);
        ScrollListMatcherOrchestrator.OnAllMatchersComplete -= UpdateScrollPosition;
        ScrollListMatcherOrchestrator.instance.ForceReevaluate(true);
        UpdateTrackPositions();
    }
}
