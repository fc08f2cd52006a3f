/*
 * Shows the tracks of the selected animation clip as rows in a tree view, building each row from a
 * template chosen by the track's animatable type and keeping the rows in step with the clip.
 * Configure must run first: it hides the templates, gives the tree view this object as view
 * provider along with the track selection set, and hooks the drag-reorder and selection callbacks.
 * After that, DrawAllTracks fills the rows, and HandleEvent adds, removes, reorders and rebuilds
 * rows as track and undo events arrive. EnterDope, EnterGraph and EnterSimulate show or hide
 * non-graphable rows and redirect wheel scrolling. Drag reorders are written back to the clip and
 * recorded on the undo stack, and the panel is told only after the layout has been rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Core.Events;
using System;
using System.Linq;
using UnityEngine.UI;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Ixdevia.UI;

/// <summary>
/// Implements IEventResponder so the events manager routes events to HandleEvent while this object
/// is enabled, and ITreeViewViewProvider so the tree view calls CreateViewForItem when it needs a
/// row view for a track.
/// </summary>
public class AnimationTracksView : MonoBehaviour, IEventResponder, ITreeViewViewProvider
{
    /// <summary>
    /// Owning panel. Its InDope and InGraph flags decide which rows are hidden and which scroll
    /// view gets wheel input, and it is notified after tracks are added, removed or reordered.
    /// </summary>
    public AnimationPanel animationPanel;

    /// <summary>
    /// Row templates, one per kind of animatable, which are cloned by CreateViewForItem.
    /// trackTemplateEmpty is used for a track with no animatable, and trackTemplateColor for an
    /// IColorableAnimatable that matched none of the earlier checks.
    /// </summary>
    [SerializeField]
    private TonicTreeViewItemView trackTemplateJoint;
    [SerializeField]
    private TonicTreeViewItemView trackTemplateCurvedEvent;
    [SerializeField]
    private TonicTreeViewItemView trackTemplateOnOffEvent;
    [SerializeField]
    private TonicTreeViewItemView trackTemplateTriggerEvent;
    [SerializeField]
    private TonicTreeViewItemView trackTemplateMedia;
    [SerializeField]
    private TonicTreeViewItemView trackTemplateMotor;
    [SerializeField]
    private TonicTreeViewItemView trackTemplatePoseBlend;
    [SerializeField]
    private TonicTreeViewItemView trackTemplatePoseMixer;
    [SerializeField]
    private TonicTreeViewItemView trackTemplateColor;
    [SerializeField]
    private TonicTreeViewItemView trackTemplateEmpty;

    /// <summary>
    /// Holds one item per track. Each lookup passes a new data object that wraps the track, so
    /// finding a row depends on the tree view matching by the wrapped track rather than by the data
    /// instance.
    /// </summary>
    [SerializeField]
    private TonicTreeView treeView;

    /// <summary>
    /// Layout root that is rebuilt immediately after rows change, so row positions are current
    /// before the panel is notified.
    /// </summary>
    [SerializeField]
    private RectTransform transformToRebuild;

    /// <summary>
    /// Forwards mouse wheel input: to the dope scroll view in dope mode, and to this object in
    /// graph and simulate mode.
    /// </summary>
    [SerializeField]
    private MouseWheelIScrollHandlerPasser viewportPasser;

    /// <summary>
    /// Only its normalized position is read here, and only while the panel is not in graph mode.
    /// </summary>
    [SerializeField]
    private ScrollRect dopeScrollView;
    /// <summary>
    /// Read for the cached scroll position while the panel is in graph mode.
    /// </summary>
    [SerializeField]
    private ScrollRect thisScrollRect;

    /// <summary>
    /// Active only while the selected clip has zero tracks. It is re-evaluated after a clear, a
    /// draw, an add, a remove and the relevant undo steps.
    /// </summary>
    [SerializeField]
    private GameObject noTracksWarning;

    /// <summary>
    /// Scroll bar container, shown in graph mode and hidden in dope mode. EnterSimulate leaves it
    /// as it is.
    /// </summary>
    [SerializeField]
    private GameObject scrollBarParentGraph;


    /// <summary>
    /// Called when Init is triggered for the view. Use this to set things up for use.
    /// </summary>
    public void Configure()
    {
        // Keeping the Cell Templates under inactive GameObjects lets me use Prefabs with nested children for them,
        // allowing for a more flexible and functional cell design, as well as being easier to read in C#
        trackTemplateMedia.gameObject.SetActive(false);
        trackTemplateJoint.gameObject.SetActive(false);
        trackTemplateCurvedEvent.gameObject.SetActive(false);
        trackTemplateOnOffEvent.gameObject.SetActive(false);
        trackTemplateTriggerEvent.gameObject.SetActive(false);
        trackTemplateMotor.gameObject.SetActive(false);
        trackTemplatePoseBlend.gameObject.SetActive(false);
        trackTemplatePoseMixer.gameObject.SetActive(false);
        trackTemplateColor.gameObject.SetActive(false);
        trackTemplateEmpty.gameObject.SetActive(false);


        // Hidden by default here; the mode branch below sets its final state.
        scrollBarParentGraph.SetActive(false);

        //Configure tree view with ITreeViewViewProvider that will construct a view, passing it its matching data
        treeView.Configure(this, StudioSelectionManager.Instance.AnimationTrackSelectionSet);

        // Handlers are added here and never removed in this class, so Configure should run once
        // per instance. Each extra call would make these callbacks run once more.
        treeView.onHierarchyChanged += handleTreeViewHierarchyChanged;
        treeView.onSelectionChanged += handleTreeViewSelectionChanged;


        // Sets the wheel target and scroll bar state for the mode the panel starts in. EnterDope
        // and EnterGraph apply the same pairs on later mode switches.
        if (animationPanel.InDope)
        {
            viewportPasser.SetTarget(dopeScrollView.gameObject);
            scrollBarParentGraph.SetActive(false);
        }
        else
        {
            viewportPasser.SetTarget(this.gameObject);
            scrollBarParentGraph.SetActive(true);
        }
    }

    private void OnEnable()
    {
        // Events sent while this object is disabled do not reach HandleEvent.
        EventsManager.Instance.RegisterResponder(this, true);
        ScrollListMatcherOrchestrator.OnAllMatchersComplete += OnScrollMatchersComplete;
    }

    private void OnDisable()
    {
        // Guarded because the events manager instance can be null at this point. The static
        // scroll-matcher event is still unsubscribed, so the static delegate no longer references
        // this object.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
        ScrollListMatcherOrchestrator.OnAllMatchersComplete -= OnScrollMatchersComplete;
    }

    /// <summary>
    /// This is called when TreeView changes its hierarchy after an item is dragged.
    /// </summary>
    /// <param name="changes">The hierarchy changes that were made. Useful for adding move commands to the undo stack</param>
    private void handleTreeViewHierarchyChanged(List<TonicTreeView.TreeViewHierarchyChange> changes)
    {
        // Both maps are keyed by track, and Dictionary.Add throws if the same track appears twice
        // in changes. Example: dragging a row from index 3 to index 0 stores oldOrder[track]=3 and
        // newOrder[track]=0.
        Dictionary<BotAnimationTrack, int> newOrder = new Dictionary<BotAnimationTrack, int>();
        Dictionary<BotAnimationTrack, int> oldOrder = new Dictionary<BotAnimationTrack, int>();
        foreach (var change in changes)
        {
            oldOrder.Add((change.item.data as AnimationTrackCellTreeViewItemData).track, change.oldIndex);
            newOrder.Add((change.item.data as AnimationTrackCellTreeViewItemData).track, change.newIndex);
        }

        // The clip's order is changed before the layout rebuild and the panel notification, so
        // both of them see the new order.
        AnimationManager.Instance.selectedAnimationClip.ChangeTrackIndexes(newOrder);
        LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);

        animationPanel.HandleTrackIndexChanged();

        // Runs UpdateColors on each row in tree order once the new order is in place. The cast
        // assumes every row view is an AnimationTrackCell.
        foreach (var item in treeView.GetAllItemsInOrderedList())
        {
            (item.view as AnimationTrackCell).UpdateColors();
        }

        EventsManager.Instance.SendEvent(new UIEvent_AnimationTracksIndexesChanged());

        // Both maps go into the undo command. HandleEvent later moves rows to newIndexes on Apply
        // and to oldIndexes on Revert.
        StudioUndo.Instance.RegisterCommandState(new AnimationTracksIndexesChangedCommandState(newOrder, oldOrder));
    }

    /// <summary>
    /// Removes all Tracks from the display
    /// </summary>
    public void ClearAllItems()
    {
        // Removes rows only and leaves the clip's tracks untouched, so the warning appears only if
        // the clip itself has no tracks.
        treeView.ClearAllItems();
        noTracksWarning.SetActive(AnimationManager.Instance.selectedAnimationClip.animationTracks.Count == 0);
    }

    /// <summary>
    /// Draws all Animation Tracks for the currently selected clip
    /// </summary>
    public void DrawAllTracks()
    {
        // Rows are added in the clip's track order. In graph mode a non-graphable track still gets
        // a row, but that row is hidden at once.
        foreach (BotAnimationTrack track in AnimationManager.Instance.selectedAnimationClip.animationTracks)
        {
            treeView.AddItem(new AnimationTrackCellTreeViewItemData(track));
            if (animationPanel.InGraph && !track.IsGraphable())
            {
                treeView.GetItem(new AnimationTrackCellTreeViewItemData(track)).view.Hide();
            }
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);
        noTracksWarning.SetActive(AnimationManager.Instance.selectedAnimationClip.animationTracks.Count == 0);

        // Reapplies the selection manager's current track selection to the newly built rows, after
        // the layout has been rebuilt.
        List<TonicTreeViewItem> selected = new List<TonicTreeViewItem>();
        foreach (ISelectable selectedTrack in StudioSelectionManager.Instance.AnimationTrackSelectionSet.CurrentSelection)
        {
            selected.Add(treeView.GetItem(new AnimationTrackCellTreeViewItemData(selectedTrack as BotAnimationTrack)));
        }
        treeView.SetSelection(selected);
    }

    /// <summary>
    /// Callback for hitting the Create New Track button
    /// </summary>
    public void CreateNewTrackClicked()
    {
        // Only sends an event and adds no row. A row is added in HandleEvent when a track-created
        // event arrives.
        EventsManager.Instance.SendEvent(new UIEvent_CreateAnimationTrackClicked());
    }


    /// <summary>
    /// This system is how different areas of the UI can call events that are sent along a chain to all the objects in the scene
    /// that implement IEventResponder. This is how a singleton can still trigger updates to all the GameObjects it has
    /// references to without keeping references to all of them
    /// </summary>
    /// <param name="baseEvent">The event that was triggered</param>
    public void HandleEvent(BaseEvent baseEvent)
    {
        // Dispatches on the event's runtime type. Event types not listed here are ignored.
        switch (baseEvent)
        {
            case UIEvent_AnimationTrackCreated trackCreatedEvent:
                // The row is added first, then the warning and layout are updated, then the panel
                // is told, so the panel works against the rebuilt layout.
                treeView.AddItem(new AnimationTrackCellTreeViewItemData(trackCreatedEvent.animationTrack));
                noTracksWarning.SetActive(AnimationManager.Instance.selectedAnimationClip.animationTracks.Count == 0);
                LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);
                animationPanel.HandleTrackAdded(trackCreatedEvent.animationTrack);

                // Caches the position of the active scroll view. OnScrollMatchersComplete acts
                // only while this cache is non-null.
                if (animationPanel.InGraph)
                {
                    cachedScrollNormalizedPos = thisScrollRect.normalizedPosition;
                }
                else
                {
                    cachedScrollNormalizedPos = dopeScrollView.normalizedPosition;
                }

                if (animationPanel.InGraph)
                {
                    // In graph mode the new row is hidden straight away if its track is not
                    // graphable, as DrawAllTracks and EnterGraph do.
                    if (!trackCreatedEvent.animationTrack.IsGraphable())
                    {
                        treeView.GetItem(new AnimationTrackCellTreeViewItemData(trackCreatedEvent.animationTrack)).view.Hide();
                    }

                    foreach (BotAnimationTrack ungraphableTrack in AnimationManager.Instance.selectedAnimationClip.GetInvalidAnimationTracks())
                    {
                        if (ungraphableTrack.IsGraphable() && !treeView.GetItem(new AnimationTrackCellTreeViewItemData(ungraphableTrack)).view.IsHidden)
                        {
                            treeView.GetItem(new AnimationTrackCellTreeViewItemData(ungraphableTrack)).view.Hide();
                        }
                    }
                }
                break;

            case UIEvent_AnimationTracksRemoved trackRemovedEvent:
                {
                    // Wrappers for all removed tracks are collected first, so the tree view
                    // removes them in a single call.
                    List<ITreeViewItemData> itemsToRemove = new List<ITreeViewItemData>();
                    foreach (BotAnimationTrack track in trackRemovedEvent.animationTracks)
                    {
                        itemsToRemove.Add(new AnimationTrackCellTreeViewItemData(track));
                    }
                    treeView.RemoveItems(itemsToRemove);
                    noTracksWarning.SetActive(AnimationManager.Instance.selectedAnimationClip.animationTracks.Count == 0);

                    LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);
                    animationPanel.HandleTracksRemoved(trackRemovedEvent.animationTracks);

                    if (animationPanel.InGraph)
                    {
                        cachedScrollNormalizedPos = thisScrollRect.normalizedPosition;
                    }
                    else
                    {
                        cachedScrollNormalizedPos = dopeScrollView.normalizedPosition;
                    }

                    if (animationPanel.InGraph)
                    {
                        // In graph mode, after the removal, rows of graphable tracks that the clip
                        // reports as valid are shown again if they were hidden.
                        foreach (BotAnimationTrack validTrack in AnimationManager.Instance.selectedAnimationClip.GetValidTracks())
                        {
                            if (validTrack.IsGraphable() && treeView.GetItem(new AnimationTrackCellTreeViewItemData(validTrack)).view.IsHidden)
                            {
                                treeView.GetItem(new AnimationTrackCellTreeViewItemData(validTrack)).view.Show();
                            }
                        }
                    }
                }
                break;

            case UIEvent_UndoStackChanged undoEvent:
                // Reorder command. Apply moves the rows to the recorded new indexes and Revert
                // moves them to the old ones.
                if (undoEvent.commandState is AnimationTracksIndexesChangedCommandState)
                {
                    AnimationTracksIndexesChangedCommandState commandState = undoEvent.commandState as AnimationTracksIndexesChangedCommandState;

                    if (undoEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply)
                    {
                        foreach (BotAnimationTrack track in commandState.newIndexes.Keys)
                        {
                           TonicTreeViewItem treeViewItem = treeView.GetItem(new AnimationTrackCellTreeViewItemData(track));
                           // Rows are moved one track at a time in the dictionary's key order.
                           // Example: newIndexes {A:0} moves A's row to index 0.
                           treeView.ChangeItemIndex(treeViewItem, commandState.newIndexes[track], false);
                        }
                    }
                    else if (undoEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
                    {
                        foreach (BotAnimationTrack track in commandState.oldIndexes.Keys)
                        {
                            TonicTreeViewItem treeViewItem = treeView.GetItem(new AnimationTrackCellTreeViewItemData(track));
                            treeView.ChangeItemIndex(treeViewItem, commandState.oldIndexes[track], false);
                        }
                    }
                    else
                    {
                        // This break leaves the whole switch, so the removed, added and retargeted
                        // checks further down are skipped for this event as well.
                        break;
                    }

                    LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);
                    animationPanel.HandleTrackIndexChanged();

                    // Sends a colour rebuild event, refreshes each row's colours locally, and then
                    // announces the index change, in the same order as after a drag.
                    EventsManager.Instance.SendEvent(new UIEvent_RebuildAnimationTrackColors());

                    foreach (var item in treeView.GetAllItemsInOrderedList())
                    {
                        (item.view as AnimationTrackCell).UpdateColors();
                    }

                    EventsManager.Instance.SendEvent(new UIEvent_AnimationTracksIndexesChanged());
                }

                if (undoEvent.commandState is AnimationTracksRemovedCommandState)
                {
                    // Needs rows for the restored tracks to exist when this event arrives, because
                    // GetItem's result is passed straight to ChangeItemIndex.
                    if (undoEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
                    {
                        //track re-added, put it back in its original place
                        foreach (BotAnimationTrack track in (undoEvent.commandState as AnimationTracksRemovedCommandState).tracksAndIndexes.Keys)
                        {
                            treeView.ChangeItemIndex(treeView.GetItem(new AnimationTrackCellTreeViewItemData(track)),
                                (undoEvent.commandState as AnimationTracksRemovedCommandState).tracksAndIndexes[track], false);
                        }
                    }
                    // Runs for any change type other than Apply, which includes Revert.
                    if (undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Apply)
                    {
                        noTracksWarning.SetActive(AnimationManager.Instance.selectedAnimationClip.animationTracks.Count == 0);
                    }
                }

                if (undoEvent.commandState is AnimationTrackAddedCommandState)
                {
                    // The warning is refreshed for any change type other than Apply.
                    if (undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Apply)
                    {
                        noTracksWarning.SetActive(AnimationManager.Instance.selectedAnimationClip.animationTracks.Count == 0);
                    }
                }

                // Retargeted tracks get new rows. The old row is removed and a new one is added at
                // the same sibling index, so CreateViewForItem picks a template for the new
                // animatable. The row is selected again if it was selected before. ToList copies
                // the keys before the tree changes, and tracks without a row are skipped.
                foreach (AnimationTracksRetargetedCommandState commandState in StudioUndo.GetCommandStatesForUndoEvent<AnimationTracksRetargetedCommandState>(undoEvent))
                {
                    foreach (BotAnimationTrack track in commandState.newTargets.Keys.ToList())
                    {
                        TonicTreeViewItem treeViewItem = treeView.GetItem(new AnimationTrackCellTreeViewItemData(track));
                        if (treeViewItem != null)
                        {
                            int index = treeView.GetItemSiblingIndex(treeViewItem);
                            bool matchingTreeViewItemSelected = treeView.selectedItems.Contains(treeViewItem);
                            treeView.RemoveItems(new List<TonicTreeViewItem> { treeViewItem });
                            treeView.AddItem(new AnimationTrackCellTreeViewItemData(track), null, index);

                            if (matchingTreeViewItemSelected)
                            {
                                treeView.AddSelection(new List<TonicTreeViewItem> { treeView.GetItem(new AnimationTrackCellTreeViewItemData(track)) });
                            }
                        }
                    }
                }
                break;

            case UIEvent_AnimationTrackExpansionChanged _:
                // Caches the position of the active scroll view, in the same way as after adds and
                // removes.
                if (animationPanel.InGraph)
                {
                    cachedScrollNormalizedPos = thisScrollRect.normalizedPosition;
                }
                else
                {
                    cachedScrollNormalizedPos = dopeScrollView.normalizedPosition;
                }
                break;
        }
    }

    /// <summary>
    /// Called when the Animation Panel shifts into a mode where it can display the Dope Sheet, making visible all Tracks that are not valid in graph mode
    /// </summary>
    public void EnterDope()
    {
        AnimationManager.Instance.selectedAnimationClip.GetInvalidAnimationTracks();

        // Shows the row of each non-graphable track and leaves graphable rows as they are.
        foreach (BotAnimationTrack track in AnimationManager.Instance.selectedAnimationClip.animationTracks)
        {
            if (!track.IsGraphable())
            {
                treeView.GetItem(new AnimationTrackCellTreeViewItemData(track)).view.Show();
            }
        }
        // Sends wheel input to the dope scroll view and hides the graph scroll bars, matching the
        // dope branch in Configure.
        viewportPasser.SetTarget(dopeScrollView.gameObject);
        scrollBarParentGraph.SetActive(false);
        LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);
    }

    /// <summary>
    /// Called when the Animation Panel shifts into a mode where it can display the Graph, hiding all Tracks that are not valid in graph mode
    /// </summary>
    public void EnterGraph()
    {
        AnimationManager.Instance.selectedAnimationClip.GetInvalidAnimationTracks();
        // Rows to hide are collected first and removed from the selection, so a track is not left
        // selected while its row is hidden.
        List<TonicTreeViewItem> toHide = new List<TonicTreeViewItem>();

        foreach (BotAnimationTrack track in AnimationManager.Instance.selectedAnimationClip.animationTracks)
        {
            if (!track.IsGraphable())
            {
                toHide.Add(treeView.GetItem(new AnimationTrackCellTreeViewItemData(track)));
            }
        }

        treeView.RemoveSelection(toHide);

        foreach (TonicTreeViewItem item in toHide)
        {
            item.view.Hide();
        }        
        
        viewportPasser.SetTarget(this.gameObject);
        scrollBarParentGraph.SetActive(true);
        LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);
    }

    /// <summary>
    /// Called when the Animation Panel shifts into Simulate mode, hiding all Tracks that are not valid in graph mode
    /// </summary>
    public void EnterSimulate()
    {
        // Hides the same rows as EnterGraph and also deselects them, but leaves the scroll bar
        // container as it is.
        List<TonicTreeViewItem> toHide = new List<TonicTreeViewItem>();

        foreach (BotAnimationTrack track in AnimationManager.Instance.selectedAnimationClip.animationTracks)
        {
            if (!track.IsGraphable())
            {
                toHide.Add(treeView.GetItem(new AnimationTrackCellTreeViewItemData(track)));
            }
        }

        treeView.RemoveSelection(toHide);

        foreach (TonicTreeViewItem item in toHide)
        {
            item.view.Hide();
        }

        viewportPasser.SetTarget(this.gameObject);
        LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);
    }

    public void ForceRebuildLayoutNow()
    {
        // Lets outside callers settle row positions immediately before reading them.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);
    }

    public float GetTrackLocalYOffset(BotAnimationTrack animationTrack)
    {
        // A movement track with a parent dimensional track is looked up through its parent's row.
        // Example: child X of parent P finds P's row and asks it for X's offset. If no row is
        // found the method returns 0.
        BotAnimationTrack parentTrack = animationTrack;
        if (animationTrack is MovementAnimationTrack && (animationTrack as MovementAnimationTrack).parentDimensionalTrack != null)
        {
            parentTrack = (animationTrack as MovementAnimationTrack).parentDimensionalTrack;
        }
        TonicTreeViewItem item = treeView.GetItem(new AnimationTrackCellTreeViewItemData(parentTrack));
        if (item == null)
        {
           return 0;
        }

        return (item.view as AnimationTrackCell).GetKeyframeYLocalOffset(animationTrack);
    }

    public List<BotAnimationTrack> GetExpandedTracks()
    {
        // Collects the tracks of expanded rows in tree order. The cast assumes every row view is
        // an AnimationTrackCell.
        List<BotAnimationTrack> expandedTracks = new List<BotAnimationTrack>();
        foreach (TonicTreeViewItem token in treeView.GetAllItemsInOrderedList())
        {
            AnimationTrackCell cell = token.view as AnimationTrackCell;
            if (cell.isExpanded)
            {
                expandedTracks.Add(cell.animationTrack);
            }
        }
        return expandedTracks;
    }

    //-------------------------------------------------------------------------------------------------
    #region ITreeViewViewProvider
    public TonicTreeViewItemView CreateViewForItem(ITreeViewItemData item)
    {
        // Types are checked in order and the first match wins, so an animatable matching several
        // types gets the earlier template, and IColorableAnimatable is tried last. Each template
        // is switched on only for the Instantiate call, so the clone starts active while the
        // template stays inactive. A null animatable gets the empty template.
        BotAnimationTrack animationTrack = (item as AnimationTrackCellTreeViewItemData).track;

        if (animationTrack.animatable == null)
        {
            trackTemplateEmpty.gameObject.SetActive(true);
            GameObject newGO = GameObject.Instantiate(trackTemplateEmpty.gameObject);
            trackTemplateEmpty.gameObject.SetActive(false);
            return newGO.GetComponent<TonicTreeViewItemView>();
        }
        else if (animationTrack.animatable is ArticulationJoint)
        {
            trackTemplateJoint.gameObject.SetActive(true);
            GameObject newGO = GameObject.Instantiate(trackTemplateJoint.gameObject);
            trackTemplateJoint.gameObject.SetActive(false);
            return newGO.GetComponent<TonicTreeViewItemView>();
        }
        else if (animationTrack.animatable is CurvedEventCaster) 
        { 
            trackTemplateCurvedEvent.gameObject.SetActive(true);
            GameObject newGO = GameObject.Instantiate(trackTemplateCurvedEvent.gameObject);
            trackTemplateCurvedEvent.gameObject.SetActive(false);
            return newGO.GetComponent<TonicTreeViewItemView>();
        }
        else if (animationTrack.animatable is OnOffEventCaster)
        {
            trackTemplateOnOffEvent.gameObject.SetActive(true);
            GameObject newGO = GameObject.Instantiate(trackTemplateOnOffEvent.gameObject);
            trackTemplateOnOffEvent.gameObject.SetActive(false);
            return newGO.GetComponent<TonicTreeViewItemView>();
        }
        else if (animationTrack.animatable is TriggerEventCaster)
        {
            trackTemplateTriggerEvent.gameObject.SetActive(true);
            GameObject newGO = GameObject.Instantiate(trackTemplateTriggerEvent.gameObject);
            trackTemplateTriggerEvent.gameObject.SetActive(false);
            return newGO.GetComponent<TonicTreeViewItemView>();
        }
        else if (animationTrack.animatable is BotMediaEffector)
        {
            trackTemplateMedia.gameObject.SetActive(true);
            GameObject newGO = GameObject.Instantiate(trackTemplateMedia.gameObject);
            trackTemplateMedia.gameObject.SetActive(false);
            return newGO.GetComponent<TonicTreeViewItemView>();
        }
        else if (animationTrack.animatable is Motor)
        {
            trackTemplateMotor.gameObject.SetActive(true);
            GameObject newGO = GameObject.Instantiate(trackTemplateMotor.gameObject);
            trackTemplateMotor.gameObject.SetActive(false);
            return newGO.GetComponent<TonicTreeViewItemView>();
        }
        else if (animationTrack.animatable is PoseBlend)
        {
            trackTemplatePoseBlend.gameObject.SetActive(true);
            GameObject newGO = GameObject.Instantiate(trackTemplatePoseBlend.gameObject);
            trackTemplatePoseBlend.gameObject.SetActive(false);
            return newGO.GetComponent<TonicTreeViewItemView>();
        }
        else if (animationTrack.animatable is PoseMixer)
        {
            trackTemplatePoseMixer.gameObject.SetActive(true);
            GameObject newGO = GameObject.Instantiate(trackTemplatePoseMixer.gameObject);
            trackTemplatePoseMixer.gameObject.SetActive(false);
            return newGO.GetComponent<TonicTreeViewItemView>();
        }
        else if (animationTrack.animatable is IColorableAnimatable)
        {
            trackTemplateColor.gameObject.SetActive(true);
            GameObject newGO = GameObject.Instantiate(trackTemplateColor.gameObject);
            trackTemplateColor.gameObject.SetActive(false);
            return newGO.GetComponent<TonicTreeViewItemView>();
        }
        else
        {
            // No template fits this animatable type. An error is logged and null is returned to
            // the tree view.
            Debug.LogError("Don't know how to make track cell for this track type");
        }

        return null;
    }

    private void handleTreeViewSelectionChanged(List<TonicTreeViewItem> newSelection, List<TonicTreeViewItem> oldSelection)
    {
        // A selection change makes the solo set follow the current track selection. The new and
        // old selection lists are not used.
        AnimationManager.Instance.soloTracks.SetSoloedTracksToCurrentTrackSelection();
    }

    /// <summary>
    /// Holds a value after an add, a remove or an expansion change, and is cleared once the scroll
    /// matchers report that they are complete.
    /// </summary>
    private Vector2? cachedScrollNormalizedPos;

    /// <summary>
    /// Runs when all scroll list matchers finish. It does nothing unless a position is cached, and
    /// it ends with the cache cleared.
    /// </summary>
    private void OnScrollMatchersComplete()
    {
        if(cachedScrollNormalizedPos != null)
        {
            if (animationPanel.InGraph)
            {
                cachedScrollNormalizedPos = thisScrollRect.normalizedPosition;
            }
            else
            {
                cachedScrollNormalizedPos = dopeScrollView.normalizedPosition;
            }

            cachedScrollNormalizedPos = null;
        }
    }


    #endregion ITreeViewViewProvider
    //----------------------------------------------------

}
