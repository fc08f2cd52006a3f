/*
 * Tree-view cell for one animation track that mirrors the view mode and the track's validity,
 * expansion and live-record state, and adds keyframes at the selected frame. Configure must run
 * first: it caches the track, records the original image colours, applies the current mode and
 * registers the cell with the track selection set, which OnDestroy undoes. After that, events
 * received while the cell is enabled switch modes, recolour it, refresh validity and the record
 * toggle, or expand it when markers land on its track. ToggleExpand and the per-frame mask-bounds
 * check report changes back out through the events manager.
 */
using JalveVio.Core.Events;
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.CoreAnimation;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AnimationTrackCell : TonicTreeViewItemView, IEventResponder, ISelectableView {

    /// <summary>
    /// Set from the tree item's data in Configure; most members read it and assume Configure has
    /// already run.
    /// </summary>
    public BotAnimationTrack animationTrack { get; private set; } = null;

    public TextMeshProUGUI trackName = default;
    public RectTransform keyframeCenter = default;
    /// <summary>
    /// Images tinted with the track's primary graph colour; null entries are skipped wherever this
    /// list is used.
    /// </summary>
    public List<Image> colorizePrimary = default;
    public List<Image> colorizeSecondary = default;
    /// <summary>
    /// Played forward on expand and backward on collapse, but only when ToggleExpand is asked to
    /// animate.
    /// </summary>
    public DirtyCoreTweener expandTweener = default;
    
    public Sprite unExpandedHeaderImage = default;
    public Sprite expandedHeaderImage = default;
    public Image headerImage = default;

    public JalveVioToggle recordLiveToggle = default;

    public AnimationTrackColors colorsProvider = default;
    public AnimationTracksView tracksView = default;

    /// <summary>
    /// Rebuilt immediately after each expansion change so that layout reads see the new size.
    /// </summary>
    public RectTransform transformToRebuildOnExpansion = default;

    public AnimationTrackScrollPasser scrollPasser = default;

    public GameObject addKeyframeButtonParent = default;
    
    public GameObject addKeyframeButton = default;
    public CanvasGroup validCanvasGroup = default;
    public GameObject invalidIconParent = default;
    public Transform subcellParent = default;

    public GameObject expandImageGO = default;
    /// <summary>
    /// Its world y is the threshold below which the keyframe centre counts as out of bounds in
    /// Update.
    /// </summary>
    public Transform maskBoundsTransform = default;
    public float invalidAlpha = .4f;

    /// <summary>
    /// Colours the tinted images had at configure time; dope and simulate modes restore them after
    /// graph mode has recoloured the images.
    /// </summary>
    private Dictionary<Image, Color> originalColors = new Dictionary<Image, Color>();

    public bool isExpanded { get; protected set; }

    protected bool valid = true;
    /// <summary>
    /// Update stores here the last out-of-bounds value it sent; it starts true.
    /// </summary>
    protected bool inMaskBounds = true;

    /// <summary>
    /// Event registration follows the component's enabled state, so a disabled cell ignores all
    /// events.
    /// </summary>
    private void OnEnable() {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDisable() {
        if (EventsManager.Instance != null) {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    /// <summary>
    /// Guards OnDestroy so that a cell which was never configured does not deregister from the
    /// selection set.
    /// </summary>
    protected bool configured = false;
    protected List<AnimationTrackBaseSubcell> spawnedSubcells;
    public override void Configure(TonicTreeViewItem item) {
        base.Configure(item);

        this.configured = true;

        // Subcells start hidden; ToggleExpand shows them.
        if (this.subcellParent != null) {
            this.subcellParent.gameObject.SetActive(false);
        }

        // The item's data must be an AnimationTrackCellTreeViewItemData, and its track becomes
        // this cell's track.
        this.animationTrack = (item.data as AnimationTrackCellTreeViewItemData).track;

        for (int i = 0; i < this.colorizePrimary.Count; i++) {
            if (this.colorizePrimary[i] == null) {
                continue;
            }
            this.originalColors.Add(this.colorizePrimary[i], this.colorizePrimary[i].color);
        }
        for (int i = 0; i < this.colorizeSecondary.Count; i++) {
            if (this.colorizeSecondary[i] == null) {
                continue;
            }
            this.originalColors.Add(this.colorizeSecondary[i], this.colorizeSecondary[i].color);
        }

        this.DrawSubcells();
        this.isExpanded = false;
        this.headerImage.sprite = this.unExpandedHeaderImage;

        // The mode is picked in the order graph, then dope, with simulate as the fallback.
        if (tracksView.animationPanel.InGraph) {
            this.SetGraph();
        }
        else if (tracksView.animationPanel.InDope) {
            this.SetDope();
        }
        else {
            this.SetSimulate();
        }
        StudioSelectionManager.Instance.AnimationTrackSelectionSet.RegisterSelectableView(this.animationTrack, this);
        this.scrollPasser.Configure(this.tracksView.animationPanel.activeAnimationView);
        // Both state refreshes run unanimated so that a fresh cell appears in its final state at
        // once.
        UpdateValidState(false);
        this.UpdateRecordToggleState(false);
    }

    public virtual void OnDestroy() {
        if (this.configured && StudioSelectionManager.Instance != null) {
            StudioSelectionManager.Instance.AnimationTrackSelectionSet.DeregisterSelectableView(this.animationTrack, this);
        }
    }

    /// <summary>
    /// Recolouring applies only in graph mode; the other modes keep the original colours.
    /// </summary>
    public virtual void UpdateColors() {
        if (!tracksView.animationPanel.InGraph) {
            return;
        }
        AnimationTrackColors.TrackColors trackColors = this.colorsProvider.GetTrackColorsForTrack(this.animationTrack);
        for (int i = 0; i < this.colorizePrimary.Count; i++) {
            if (this.colorizePrimary[i] == null) {
                continue;
            }
            this.colorizePrimary[i].color = trackColors.primary;
        }
        for (int i = 0; i < this.colorizeSecondary.Count; i++) {
            if (this.colorizeSecondary[i] == null) {
                continue;
            }
            this.colorizeSecondary[i].color = trackColors.secondary;
        }
    }

    public void UpdateRecordToggleState(bool animated) {
        if (this.recordLiveToggle == null) {
            return;
        }
        // The toggle is hidden when there is no active control scheme, no animatable on the track,
        // or no control map for that animatable. Otherwise it shows the map's live state and is
        // disabled while the animation player is playing.
        if (ControlSchemeManager.Instance.activeControlScheme == null) {
            this.recordLiveToggle.gameObject.SetActive(false);
            return;
        }
        if (this.animationTrack.animatable == null) {
            this.recordLiveToggle.gameObject.SetActive(false);
            return;
        }
        ILiveControlMap controlMap = ControlSchemeManager.Instance.activeControlScheme.GetControlMapForAnimatable(this.animationTrack.animatable);
        if (controlMap == null) {
            this.recordLiveToggle.gameObject.SetActive(false);
            return;
        }
        this.recordLiveToggle.gameObject.SetActive(true);
        this.recordLiveToggle.SetState(controlMap.Live, animated);
        this.recordLiveToggle.SetDisabled(AnimationManager.Instance.animationPlayer.Playing);
    }

    /// <summary>
    /// Relies on an active scheme and a control map for the track's animatable, which are the same
    /// conditions under which the toggle is shown.
    /// </summary>
    public void SetRecordToggle(bool on) {
        ILiveControlMap controlMap = ControlSchemeManager.Instance.activeControlScheme.GetControlMapForAnimatable(this.animationTrack.animatable);
        if(on) {
            controlMap.SetLive();
        }
        else {
            controlMap.SetNotLive();
        }
    }

    /// <summary>
    /// The base cell spawns no subcells; overriding types fill the subcell parent.
    /// </summary>
    protected virtual void DrawSubcells() {
        
    }

    protected virtual void SetGraph() {
        this.UpdateColors();
        // Keyframes can be added in graph and dope modes, but the add button is hidden in simulate
        // mode.
        this.addKeyframeButtonParent.gameObject.SetActive(true);
    }

    protected virtual void SetDope() {
        foreach (KeyValuePair<Image, Color> kvp in this.originalColors) {
            kvp.Key.color = kvp.Value;
        }
        this.addKeyframeButtonParent.gameObject.SetActive(true);
    }

    protected virtual void SetSimulate() {
        foreach (KeyValuePair<Image, Color> kvp in this.originalColors) {
            kvp.Key.color = kvp.Value;
        }
        this.addKeyframeButtonParent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the keyframe row's y in the cell's parent space by adding the centre's anchored y to
    /// the cell's own. For example, a cell at -120 with its centre at -20 gives -140. The track
    /// argument is not used here.
    /// </summary>
    public virtual float GetKeyframeYLocalOffset(BotAnimationTrack animationTrackForPosition) {
        return (base.transform as RectTransform).anchoredPosition.y + this.keyframeCenter.anchoredPosition.y;
    }

    public virtual void ToggleExpand(bool playTweener) {

        if (this.subcellParent != null) {
            if (this.isExpanded) {
                this.subcellParent.gameObject.SetActive(false);
            }
            else {
                this.subcellParent.gameObject.SetActive(true);
            }
        }

        if (this.isExpanded) {
            if (playTweener) {
                this.expandTweener.Play(false, null, true);
            }
            this.isExpanded = false;

            this.headerImage.sprite = this.unExpandedHeaderImage;
        }
        else {
            if (playTweener) {
                this.expandTweener.Play(true, null, true);
            }
            this.isExpanded = true;
            this.headerImage.sprite = this.expandedHeaderImage;
        }

        // The rebuild runs before the event so that listeners, such as the simulation view
        // realigning its rows, read the new layout.
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.transformToRebuildOnExpansion);
        EventsManager.Instance.SendEvent(new UIEvent_AnimationTrackExpansionChanged(this.animationTrack, this.isExpanded));
    }

    public virtual void HandleAddKeyframeClicked() {
        ProcessAddKeyframeClick();
    }

    /// <summary>
    /// soloedDimension limits the insert to one dimension; the parameterless overload passes null,
    /// meaning no limit.
    /// </summary>
    public virtual void HandleAddKeyframeClicked(int soloedDimension) {
        ProcessAddKeyframeClick(soloedDimension);
    }

    private void ProcessAddKeyframeClick(int? soloedDimension = null) {
        // Nothing happens when the track has no animatable or already has a keyframe at the
        // selected frame.
        if (this.animationTrack.animatable != null) {

            if (this.animationTrack.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) == null)
            {
                // The keyframe value is the animatable driver's current target. The returned
                // inserts can span more than one track.
                List<BotAnimationTrack.KeyframeInsertResult> inserts = this.animationTrack.SetKeyframeOrGetAnInsert(this.animationTrack.animatable.GetAnimatableDriver().GetCurrentTarget(), AnimationManager.Instance.SelectedFrame, soloedDimension);
                if (inserts.Count > 0) {

                    // The previous and next neighbours of every insert go into this one list, and
                    // the inserted keyframes are grouped per track, so a single undo step covers
                    // the whole click.
                    List<KeyframeInsertionNeighbor> prevNeighborsToIncorporate = new List<KeyframeInsertionNeighbor>();
                    Dictionary<BotAnimationTrack, List<BotKeyframe>> addedToCommand = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();

                    foreach (BotAnimationTrack.KeyframeInsertResult insert in inserts) {
                        if (insert.prevNeighbor != null) {
                            prevNeighborsToIncorporate.Add(insert.prevNeighbor);
                        }
                        if (insert.nextNeighbor != null) {
                            prevNeighborsToIncorporate.Add(insert.nextNeighbor);
                        }
                        if (!addedToCommand.ContainsKey(insert.insertedFrame.animationTrack)) {
                            addedToCommand.Add(insert.insertedFrame.animationTrack, new List<BotKeyframe>());
                        }
                        addedToCommand[insert.insertedFrame.animationTrack].Add(insert.insertedFrame);

                    }
                    // No undo command is registered when nothing was inserted.
                    StudioUndo.Instance.RegisterCommandState(new KeyframesAddedCommandState(addedToCommand, prevNeighborsToIncorporate));
                }
            }
        }
    }

    public void HandleEvent(BaseEvent baseEvent) {
        switch (baseEvent) {
            case UIEvent_AnimationViewEnteredGraph event_AnimationViewEnteredGraph:
                this.SetGraph();
                break;
            case UIEvent_AnimationViewEnteredDope event_AnimationViewEnteredDope:
                this.SetDope();
                break;
            case UIEvent_AnimationViewEnteredSimulate event_AnimationViewEnteredSimulate:
                this.SetSimulate();
                break;
            // Adding or removing tracks triggers a colour refresh and an animated validity check.
            case UIEvent_AnimationTracksRemoved event_AnimationTracksRemoved:
            case UIEvent_AnimationTrackCreated event_AnimationTrackCreated:
                this.UpdateColors();
                UpdateValidState(true);
                break;
            case UIEvent_UndoStackChanged event_UndoStackChanged:
                // Colours refresh when track add or remove commands are undone or redone, but not
                // when they first enter the stack.
                if ((StudioUndo.CommandStateIsOrContainsType<AnimationTracksRemovedCommandState>(event_UndoStackChanged.commandState) ||
                        StudioUndo.CommandStateIsOrContainsType<AnimationTrackAddedCommandState>(event_UndoStackChanged.commandState)) &&
                        event_UndoStackChanged.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added) {
                    this.UpdateColors();
                }
                break;
            case UIEvent_AnimationMarkersAdded event_AnimationMarkersAdded:
                // Any new marker on this track expands a collapsed cell. Once the cell is
                // expanded, later markers in the same batch do not collapse it again.
                foreach (AnimationMarker marker in event_AnimationMarkersAdded.markers) {
                    if (marker.parentTrack == this.animationTrack && !this.isExpanded) {
                        this.ToggleExpand(true);
                    }
                }
                break;
            // Each of these events can change whether the record toggle shows, its live state, or
            // whether it is disabled.
            case UIEvent_ActiveControlSchemeChanged activeControlSchemeChanged:
            case UIEvent_ControlMapConfigurationCompleted controlMapConfigurationCompleted:
            case UIEvent_ControlMapDeviceConnectionStateChanged controlMapDeviceConnectionStateChanged:
            case UIEvent_ControlMapLiveChanged controlMapLiveChanged:
            case UIEvent_AnimationStoppedPlaying animationStoppedPlaying:
            case UIEvent_AnimationBeganPlaying animationBeganPlaying:
                this.UpdateRecordToggleState(true);
                break;
        }
    }

    

    public void SetViewSelected() {

    }

    public void SetViewUnselected() {

    }

    public GameObject GetGameObject() {
        return this.gameObject;
    }

    /// <summary>
    /// The track is the selectable this cell was registered for in Configure.
    /// </summary>
    public ISelectable GetSelectable() {
        return this.animationTrack;
    }

    /// <summary>
    /// A track is invalid when its parent clip lists it among the invalid tracks. An invalid cell
    /// fades to 0.4 alpha over 0.25 s, or snaps there when not animated, hides the add keyframe
    /// button and shows the invalid icon. A valid cell reverses each of these steps.
    /// </summary>
    public virtual void UpdateValidState(bool animated) {
        
        if (this.animationTrack.parentClip.GetInvalidAnimationTracks().Contains(this.animationTrack)) {
            this.valid = false;
            if (this.validCanvasGroup != null) {
                if (animated) {
                    this.validCanvasGroup.DOFade(0.4f, 0.25f).SetEase(Ease.OutQuad);
                }
                else {
                    this.validCanvasGroup.alpha = 0.4f;
                }
            }
            if (this.addKeyframeButton != null) {
                this.addKeyframeButton.gameObject.SetActive(false);
            }
            if(this.invalidIconParent != null) {
                this.invalidIconParent.SetActive(true);
            }
        }
        else {
            this.valid = true;
            if (this.validCanvasGroup != null) {
                if (animated) {
                    this.validCanvasGroup.DOFade(1f, 0.25f).SetEase(Ease.OutQuad);
                }
                else {
                    this.validCanvasGroup.alpha = 1f;
                }
            }
            if (this.addKeyframeButton != null) {
                this.addKeyframeButton.gameObject.SetActive(true);
            }
            if (this.invalidIconParent != null) {
                this.invalidIconParent.SetActive(false);
            }
        }
    }

    protected virtual void Update() {
        // Compares world positions: the keyframe centre is out of bounds when it sits below the
        // mask transform.
        bool trackKeyframeIsOutOfBounds = (keyframeCenter.position.y < this.maskBoundsTransform.position.y);
        // The event fires only when the new out-of-bounds value differs from the stored flag, and
        // the flag then takes that value. Because the flag starts true, a cell that starts in
        // bounds reports once on its first frame.
        if ((this.inMaskBounds && !trackKeyframeIsOutOfBounds) || (!this.inMaskBounds && trackKeyframeIsOutOfBounds)) {
            EventsManager.Instance.SendEvent(new UIEvent_TrackChangedInMaskBounds(this.animationTrack, trackKeyframeIsOutOfBounds));
            this.inMaskBounds = trackKeyframeIsOutOfBounds;
        }
    }
}
