/*
 * Keeps a table that lists, for each frame of the clip, the monitored tracks that have a keyframe
 * on that frame. It acts as the data provider for a ConsolidatedTrackKeyframesView, so one row
 * shows a combined keyframe wherever any monitored track has one. Keyframe events, and undo steps
 * that touch keyframe edits, rescan the affected track and mark the view dirty. Selection changes
 * only mark the selection dirty. A click on a combined keyframe selects, adds or toggles every
 * keyframe on that frame. Configure must run before use, and Dispose undoes its subscriptions.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class AnimationMasterKeyframesView : MonoBehaviour, JalveVio.Core.Events.IEventResponder, IConsolodatedTrackKeyframesViewDataProvider
{
    /// <summary>
    /// Carries only a frame index. One is created for each frame that has at least one monitored
    /// keyframe.
    /// </summary>
    public class MasterFrameContainer : IFrameContainer
    {
        private int _frame;
        public int Frame { get { return _frame; } }

        public MasterFrameContainer(int frame)
        {
            _frame = frame;
        }
    }

    [SerializeField]
    CanvasGroup cullCanvasGroup;

    [SerializeField]
    Transform maskAnchor;

    [SerializeField]
    ConsolidatedTrackKeyframesView consolidatedKeyframesView;

    /// <summary>
    /// Decides whether an event or a selection change concerns this view.
    /// </summary>
    HashSet<BotAnimationTrack> tracksToMonitor;
    /// <summary>
    /// Indexed by frame, with durationInFrames + 1 entries so that both frame 0 and the last frame
    /// have a slot; a clip of 120 frames gives 121 entries.
    /// </summary>
    MasterKeyframeData[] data;



    private struct MasterKeyframeData
    {
        public HashSet<BotAnimationTrack> includedTracks;
    }


    /// <summary>
    /// The table is filled before the selection handler is attached and before the consolidated
    /// view can query this provider.
    /// </summary>
    public void Configure(List<BotAnimationTrack> startingTracks)
    {

        EventsManager.Instance.RegisterResponder(this, true);

        ClearAndSetTracks(startingTracks);
        StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged += OnKeyframeSelectionChanged;

        consolidatedKeyframesView.SetDataProvider(this);
    }

    

    public void Dispose()
    {
        if(EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }

        if(StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged -= OnKeyframeSelectionChanged;
        }

        consolidatedKeyframesView.Dispose();
    }

    public void OnDestroy()
    {
        Dispose();
    }

    /// <summary>
    /// The row is fully shown while it is below the mask anchor and given zero alpha while it is
    /// above. At exactly the anchor height, alpha is left unchanged. The checks avoid rewriting
    /// alpha that already holds the target value.
    /// </summary>
    public void Update()
    {
        //if we move out of the view, go invisible since we will be masked free

        if (transform.position.y < maskAnchor.position.y)
        {
            if(cullCanvasGroup.alpha < 1.0f)
                cullCanvasGroup.alpha = 1.0f;
        }
        else if (transform.position.y > maskAnchor.position.y)
        {
            if (cullCanvasGroup.alpha > 0.0f)
                cullCanvasGroup.alpha = 0.0f;
        }
    }
    /// <summary>
    /// Sizes the table from the first track's clip, so all tracks are taken to share that clip. It
    /// then fills the table by scanning every track. An empty list leaves an empty table and no
    /// monitored tracks.
    /// </summary>
    public void ClearAndSetTracks(List<BotAnimationTrack> newTracks)
    {
        if (newTracks.Count == 0)
        {
            data = new MasterKeyframeData[0];
            tracksToMonitor = new HashSet<BotAnimationTrack>();
            return;
        }

        data = new MasterKeyframeData[newTracks[0].parentClip.durationInFrames + 1];
        for (int i = 0; i < data.Length; i++)
        {
            data[i].includedTracks = new HashSet<BotAnimationTrack>();
        }

        tracksToMonitor = new HashSet<BotAnimationTrack>(newTracks);

        foreach (var track in tracksToMonitor)
        {
            HandleTrackKeyframesChanged(track);
        }
    }


    /// <summary>
    /// Tracks already monitored are ignored. When the table length does not match this track's
    /// clip, the table is rebuilt empty, and a warning is logged if it previously had entries.
    /// </summary>
    public void AddTrack(BotAnimationTrack track)
    {

        if (tracksToMonitor.Contains(track))
            return;

        if (data == null || data.Length != (track.parentClip.durationInFrames + 1))
        {
            if(data.Length != 0)
            {
                Debug.LogWarning("Clearing master keyframe data, when there might be existing data... something went wrong.");
            }

            

            data = new MasterKeyframeData[track.parentClip.durationInFrames + 1];

            for (int i = 0; i < data.Length; i++)
            {
                data[i].includedTracks = new HashSet<BotAnimationTrack>();
            }
        }

        tracksToMonitor.Add(track);

        HandleTrackKeyframesChanged(track);
    }

    /// <summary>
    /// Removing the last monitored track resets everything to empty. Otherwise the removed tracks
    /// are rescanned first, which strips them from every frame because they are no longer
    /// monitored. Then every remaining track is rescanned.
    /// </summary>
    public void RemoveTracks(List<BotAnimationTrack> tracks)
    {
        foreach (var track in tracks)
        {
            if (tracksToMonitor.Contains(track))
                tracksToMonitor.Remove(track);
        }
        if (tracksToMonitor.Count == 0)
        {
            data = new MasterKeyframeData[0];
            tracksToMonitor = new HashSet<BotAnimationTrack>();
            return;
        }

        foreach (var track in tracks)
        {
            HandleTrackKeyframesChanged(track);
        }
        foreach (var track in tracksToMonitor)
        {
            HandleTrackKeyframesChanged(track);
        }

    }

    /// <summary>
    /// Brings one track's entries into line with its keyframes, visiting every frame. An
    /// unmonitored track is removed from each frame set. A monitored track is added where
    /// GetKeyframeFromFrame finds a keyframe and removed where it does not. For example, moving a
    /// keyframe from frame 12 to frame 20 removes the track from data[12] and adds it to data[20].
    /// </summary>
    void HandleTrackKeyframesChanged(BotAnimationTrack animationTrack)
    {
        if (!tracksToMonitor.Contains(animationTrack))
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i].includedTracks.Contains(animationTrack))
                {
                    data[i].includedTracks.Remove(animationTrack);
                }
            }
        }
        else if (tracksToMonitor.Contains(animationTrack))
        {
            for (int i = 0; i < data.Length; i++)
            {
                bool hasKeyframe = animationTrack.GetKeyframeFromFrame(i) != null;
                bool hasTrackStored = data[i].includedTracks.Contains(animationTrack);
                if (hasKeyframe && !hasTrackStored)
                {
                    data[i].includedTracks.Add(animationTrack);
                }
                else if (!hasKeyframe && hasTrackStored)
                {
                    data[i].includedTracks.Remove(animationTrack);
                }
            }
        }

        consolidatedKeyframesView.SetDirty();
    }

    /// <summary>
    /// Every selectable is cast to BotKeyframe. One changed keyframe on a monitored track is enough
    /// to request a selection-only redraw, so each loop stops at the first match.
    /// </summary>
    void OnKeyframeSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        foreach (var selected in newlySelected)
        {
            if (tracksToMonitor.Contains((selected as BotKeyframe).animationTrack))
            {
                consolidatedKeyframesView.SetSelectionOnlyDirty();
                return;
            }
        }
        foreach (var unselectd in unselected)
        {
            if (tracksToMonitor.Contains((unselectd as BotKeyframe).animationTrack))
            {
                consolidatedKeyframesView.SetSelectionOnlyDirty();
                return;
            }
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        UIEvent_AnimationKeyframesAddedToTrack addedEvent = baseEvent as UIEvent_AnimationKeyframesAddedToTrack;
        if (addedEvent != null)
        {
            HandleTrackKeyframesChanged(addedEvent.animationTrack);
            return;
        }

        UIEvent_AnimationKeyframesChanged changedEvent = baseEvent as UIEvent_AnimationKeyframesChanged;
        if (changedEvent != null)
        {
            HandleTrackKeyframesChanged(changedEvent.animationTrack);
            return;
        }

        UIEvent_AnimationKeyframesRemovedFromTrack removedEvent = baseEvent as UIEvent_AnimationKeyframesRemovedFromTrack;
        if (removedEvent != null)
        {
            HandleTrackKeyframesChanged(removedEvent.animationTrack);
            return;
        }

        UIEvent_UndoStackChanged undoEvent = baseEvent as UIEvent_UndoStackChanged;
        if (undoEvent != null)
        {
            // Handles only stack changes that are not Added and whose command state is or contains
            // KeyframeEditedCommandState. Tracks are collected without duplicates, so each is
            // rescanned once.
            if (StudioUndo.CommandStateIsOrContainsType<KeyframeEditedCommandState>(undoEvent.commandState) 
                && undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
            {
                List<KeyframeEditedCommandState> editCommandStates = StudioUndo.GetCommandStates<KeyframeEditedCommandState>(undoEvent.commandState);

                List<BotAnimationTrack> tracks = new List<BotAnimationTrack>();
                foreach (var state in editCommandStates)
                {
                    foreach (var keyframe in state.GetKeyframes())
                    {
                        if (!tracks.Contains(keyframe.animationTrack))
                        {
                            tracks.Add(keyframe.animationTrack);
                        }
                    }
                }
                foreach (var track in tracks)
                {
                    HandleTrackKeyframesChanged(track);
                }
            }
        }

        // Zoom moves frame positions, so the view is redrawn even though the table is unchanged.
        UIEvent_AnimationTimeFrameZoomChanged zoomChangedEvent = baseEvent as UIEvent_AnimationTimeFrameZoomChanged;
        if (zoomChangedEvent != null)
        {
            consolidatedKeyframesView.SetDirty();
            return;
        }

    }

    /// <summary>
    /// Reads one keyframe back from each track listed for the frame.
    /// </summary>
    public HashSet<BotKeyframe> GetBotKeyframesForFrame(int frame)
    {
        HashSet<BotKeyframe> keyframes = new HashSet<BotKeyframe>();

        foreach (var track in data[frame].includedTracks)
        {
            keyframes.Add(track.GetKeyframeFromFrame(frame));
        }

        return keyframes;
    }


    /// <summary>
    /// The array is sized from the selected clip, not from the table. Slots for frames without
    /// keyframes stay null.
    /// </summary>
    public IFrameContainer[] GetFrameContainersAtFrameIndexes(ConsolidatedTrackKeyframesView consolidatedTrackView)
    {
        IFrameContainer[] frameContainers = new IFrameContainer[AnimationManager.Instance.selectedAnimationClip.durationInFrames + 1];
        for (int i = 0; i < data.Length; i++)
        {
            if (data[i].includedTracks.Count > 0)
            {
                frameContainers[i] = new MasterFrameContainer(i);
            }
        }
        return frameContainers;
    }

    public int GetFrameDurration()
    {
        return AnimationManager.Instance.selectedAnimationClip.durationInFrames;
    }

    /// <summary>
    /// An entry is true only when the combined keyframe on that frame is fully selected.
    /// </summary>
    public bool[] GetSelectedFramesAtFrameIndexes(ConsolidatedTrackKeyframesView consolidatedView)
    {
        HashSet<ISelectable> selectedHash = StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelectionHash;
        bool[] selectedFrames = new bool[data.Length];

        for (int i = 0; i < data.Length; i++)
        {
            selectedFrames[i] = AllKeyframesInFrameSelected(i, selectedHash);
        }

        return selectedFrames;

    }

    /// <summary>
    /// Returns false for a frame with no keyframes, and true only when every keyframe on the frame
    /// is in the selection set.
    /// </summary>
    bool AllKeyframesInFrameSelected(int frame, HashSet<ISelectable> selectedHash)
    {
        HashSet<BotKeyframe> keyframes = GetBotKeyframesForFrame(frame);

        if (keyframes.Count == 0)
        {
            return false;
        }

        //if the master contains any keyframe at all
        foreach (var keyframe in keyframes)
        {
            //and there is any keyframe that is not selected.
            if (!selectedHash.Contains(keyframe))
            {
                //then not all selected
                return false;
            }
        }
        return true;
    }

    public void HandleTrackClickPointerDown(IFrameContainer selected)
    {
        if (selected == null)
        {
            return;
        }


        // Shift is checked first, so holding Shift together with Control or Command adds to the
        // selection rather than toggling.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            HandleMasterKeyframeMouseDown(selected.Frame, true, false);
        }
        else if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightCommand) || Input.GetKey(KeyCode.RightControl))
        {
            HandleMasterKeyframeMouseDown(selected.Frame, false, true);
        }
        else
        {
            HandleMasterKeyframeMouseDown(selected.Frame, false, false);
        }
    }

    /// <summary>
    /// Acts on all keyframes of the frame at once. Suppose frame 10 has keyframes on tracks A and
    /// B, and only A is selected. Add puts B into the selection, toggle adds both, and a plain
    /// click replaces the selection with A and B. If both are already selected, toggle removes
    /// both, and a plain click leaves the selection untouched.
    /// </summary>
    public void HandleMasterKeyframeMouseDown(int targetFrame, bool add, bool toggle)
    {


        HashSet<BotKeyframe> keyframes = GetBotKeyframesForFrame(targetFrame);

        List<ISelectable> keyframesList = new List<ISelectable>();
        foreach (var keyframe in keyframes)
        {
            keyframesList.Add(keyframe);
        }

        if (add)
        {

            StudioSelectionManager.Instance.KeyframeSelectionSet.AddToSelection(keyframesList);
            return;
        }

        HashSet<ISelectable> selectedHash = StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelectionHash;

        bool allKeyframesInFrameSelected = AllKeyframesInFrameSelected(targetFrame, selectedHash);

        if (toggle)
        {
            if (allKeyframesInFrameSelected)
            {
                StudioSelectionManager.Instance.KeyframeSelectionSet.RemoveFromSelection(keyframesList);
            }
            else
            {
                StudioSelectionManager.Instance.KeyframeSelectionSet.AddToSelection(keyframesList);
            }
            return;
        }

        if (!allKeyframesInFrameSelected)
        {
            StudioSelectionManager.Instance.KeyframeSelectionSet.SetSelection(keyframesList);
        }
    }

    public List<ISelectable> GetSelectablesForFrame(ConsolidatedTrackKeyframesView consolidatedView, int frame)
    {
        List<ISelectable> selected = new List<ISelectable>();

        // Null lookups are filtered out, so a listed track with no keyframe at the frame adds
        // nothing.
        if (data[frame].includedTracks != null)
        {
            foreach (var keyframe in data[frame].includedTracks)
            {
                if (keyframe.GetKeyframeFromFrame(frame) != null)
                {
                    selected.Add(keyframe.GetKeyframeFromFrame(frame));
                }
            }
        }

        return selected;
    }

    public void SetYPos(float yPos)
    {
        (transform as RectTransform).anchoredPosition = new Vector2(0, yPos);
    }

    /// <summary>
    /// A null container gives an empty list. Otherwise the tracks stored for the container's frame
    /// are copied out.
    /// </summary>
    public List<BotAnimationTrack> GetAnimationTracksForFrameContainer(IFrameContainer frameContainer)
    {
        List<BotAnimationTrack> animationTracks = new List<BotAnimationTrack>();

        if(frameContainer != null)
        {
            foreach (BotAnimationTrack track in data[frameContainer.Frame].includedTracks)
            {
                animationTracks.Add(track);
            }
        }
        

        return animationTracks;

    }
}
