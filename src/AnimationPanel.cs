/*
 * Keeps one of three timeline views active and the track list in the matching mode. Configure sets
 * up the child views, draws the tracks and activates the current view. View events go through
 * SetView, which deactivates the old view before switching. A new clip selection redraws
 * everything for the same view. Track additions, removals and reorders reach only the dope or
 * graph view.
 */
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

/// <summary>
/// The animate tab's timeline panel: the tools and the time stamps above, the track list on the side
/// and one of three views beside it (dope sheet, graph or simulation). It switches views on the
/// view events, redraws for the selected clip, and passes track changes on to the keyframe view in
/// use.
/// </summary>
public class AnimationPanel : BaseMenu
{
    [SerializeField]
    private AnimationTracksView tracksView;
    [SerializeField]
    private AnimationKeyframesView dopeView;
    [SerializeField]
    private AnimationKeyframesView graphView;
    [SerializeField]
    private AnimationSimulationView simulationView;
    [SerializeField]
    private AnimationToolsPanel toolsPanel;
    [SerializeField]
    private TimeStampView timeStampView;

    [SerializeField]
    private GameObject dopeParent;
    [SerializeField]
    private GameObject graphParent;
    [SerializeField]
    private GameObject simulateParent;

    /// <summary>
    /// Starts in the dope view and is changed only by SetView.
    /// </summary>
    public ActiveAnimationView activeAnimationView { get; private set; } = ActiveAnimationView.Dope;

    public bool InDope
    {
        get { return activeAnimationView == ActiveAnimationView.Dope; }
    }

    public bool InGraph
    {
        get { return activeAnimationView == ActiveAnimationView.Graph; }
    }

    public bool InSimulate
    {
        get { return activeAnimationView == ActiveAnimationView.Simulate; }
    }

    public override void Configure()
    {
        // Child views are configured before any drawing. Here and in SetView, SetParentsActive
        // runs before ActivateView.
        base.Configure();
        timeStampView.Configure();
        tracksView.Configure();
        dopeView.Configure();
        graphView.Configure();
        SetParentsActive();
        tracksView.DrawAllTracks();
        EnterTracksView();
        ActivateView(activeAnimationView);
        toolsPanel.Configure();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Only the dope and graph views get HandleDestroy.
        dopeView.HandleDestroy();
        graphView.HandleDestroy();
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_AnimationViewEnteredDope _:
                SetView(ActiveAnimationView.Dope);
                break;
            case UIEvent_AnimationViewEnteredGraph _:
                SetView(ActiveAnimationView.Graph);
                break;
            case UIEvent_AnimationViewEnteredSimulate _:
                SetView(ActiveAnimationView.Simulate);
                break;
            case UIEvent_BotAnimationClipSelected _:
                // A different clip: the time line, rows and keyframes are drawn again from scratch.
                if (configured)
                {
                    DeactivateView(activeAnimationView);
                    timeStampView.Redraw();
                    tracksView.ClearAllItems();
                    tracksView.DrawAllTracks();
                    EnterTracksView();
                    ActivateView(activeAnimationView);
                }
                break;
        }
        // Every event, whether handled here or not, also goes to the base menu.
        base.HandleEvent(baseEvent);
    }

    /// <summary>
    /// The internal movement tracks of a dimensional track, which the graph draws one by one.
    /// </summary>
    public List<BotAnimationTrack> GetTracksForDimensionalTrack(DimensionalAnimationTrack dimensionalTrack)
    {
        // Cast throws InvalidCastException if an internal track is not a BotAnimationTrack.
        return dimensionalTrack.internalTracks.Cast<BotAnimationTrack>().ToList();
    }

    public void HandleTrackIndexChanged()
    {
        // In the simulation view there is no keyframe view, so the change is not passed on.
        ActiveKeyframesView()?.HandleTracksIndexesChanged();
    }

    public void HandleTrackAdded(BotAnimationTrack track)
    {
        ActiveKeyframesView()?.HandleTrackAdded(track);
    }

    public void HandleTracksRemoved(List<BotAnimationTrack> tracks)
    {
        ActiveKeyframesView()?.HandleTracksRemoved(tracks);
    }

    private void SetView(ActiveAnimationView view)
    {
        // Entering the view already shown does nothing, so it is not deactivated and activated
        // again.
        if (view == activeAnimationView)
        {
            return;
        }
        // The old view goes inactive while activeAnimationView still names it. The parents, track
        // list mode and new view then follow the new value.
        DeactivateView(activeAnimationView);
        activeAnimationView = view;
        SetParentsActive();
        EnterTracksView();
        ActivateView(view);
    }

    private AnimationKeyframesView ActiveKeyframesView()
    {
        // Null for Simulate; callers use ?. to skip it.
        switch (activeAnimationView)
        {
            case ActiveAnimationView.Dope:
                return dopeView;
            case ActiveAnimationView.Graph:
                return graphView;
            default:
                return null;
        }
    }

    private void ActivateView(ActiveAnimationView view)
    {
        // Any value other than Simulate or Dope goes to the graph view.
        if (view == ActiveAnimationView.Simulate)
        {
            simulationView.HandleSetActive();
        }
        else
        {
            (view == ActiveAnimationView.Dope ? dopeView : graphView).HandleSetActive();
        }
    }

    private void DeactivateView(ActiveAnimationView view)
    {
        if (view == ActiveAnimationView.Simulate)
        {
            simulationView.HandleSetInactive();
        }
        else
        {
            (view == ActiveAnimationView.Dope ? dopeView : graphView).HandleSetInactive();
        }
    }

    private void EnterTracksView()
    {
        // Any value other than Dope or Graph puts the track list in simulate mode.
        switch (activeAnimationView)
        {
            case ActiveAnimationView.Dope:
                tracksView.EnterDope();
                break;
            case ActiveAnimationView.Graph:
                tracksView.EnterGraph();
                break;
            default:
                tracksView.EnterSimulate();
                break;
        }
    }

    private void SetParentsActive()
    {
        // Unassigned parents are skipped; of the assigned ones, only the active view's parent is
        // shown.
        if (dopeParent != null)
        {
            dopeParent.SetActive(InDope);
        }
        if (graphParent != null)
        {
            graphParent.SetActive(InGraph);
        }
        if (simulateParent != null)
        {
            simulateParent.SetActive(InSimulate);
        }
    }
}
