/*
 * Keeps a color picker in step with the color of the selected parts and turns picker changes into
 * instant jogs of those parts. Selection changes and keyframe, scrub and undo events rebuild the
 * colorable list and refresh the swatch, or show the mixed-color marker when the colors differ. In
 * Animate mode a drag becomes one undo collapse: OnColorDragBegan opens it, OnColorChanged
 * captures the keyframes at the selected frame, and OnColorDragEnded registers the captured state
 * and closes the collapse. The ignoreColorEvent flag blocks re-entry while the panel writes the
 * picker itself or sends a jog.
 */
using CalveVan;
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.UI.Extensions.ColorPicker;

public class AnimationColorPanel : BaseMenu
{
    public ColorPickerControl colorPicker;
    public Image selectedColorImage;
    public GameObject mixedColorSelection;

    /// <summary>
    /// Replaced, not cleared, on each selection change. It holds only items that are both colorable
    /// and animatable, because the color code casts each one to IAnimatable.
    /// </summary>
    private List<IColorableAnimatable> currentColorables = new List<IColorableAnimatable>();

    public override void Configure()
    {
        base.Configure();
        // Subscribed here and removed in OnDestroy. The refresh below covers parts that were
        // already selected before the panel was configured.
        StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnPartSelectionChanged;

        UpdateCurrentSelectedColorables(StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection);
        UpdateColorBasedOnSelectables();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // The selection manager may already be gone during teardown, so the unsubscribe is skipped
        // then.
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnPartSelectionChanged;
        }
    }

    /// <summary>
    /// True while the panel writes the picker or sends a jog. Any OnColorChanged raised in that
    /// window returns at once, and HandleEvent leaves the picker value alone.
    /// </summary>
    bool ignoreColorEvent = false;

    private void OnPartSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        UpdateCurrentSelectedColorables(selectedItems);
        UpdateColorBasedOnSelectables();
    }

    public void OnColorChanged(Color color)
    {
        if (ignoreColorEvent)
        {
            return;
        }

        // A color change that arrives without a drag start still opens the undo collapse, so the
        // change is grouped the same way.
        if (!colorDragStarted)
        {
            OnColorDragBegan();
        }

        if (currentColorables.Count == 0)
        {
            return;
        }

        if(ignoreColorEvent)
        {
            return;
        }
        ignoreColorEvent = true;

        // One target per colorable, converted from the picker color through that part's own
        // driver.
        List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>();
        foreach (IColorableAnimatable colorable in currentColorables)
        {
            targets.Add(ColorDriverTargetUtil.ColorToDimensionalTarget(color, (colorable as IAnimatable).GetAnimatableDriver()));
        }

        if(JalveVio.Bottango.UI.EventsDispatcherManager.Instance.GetCurrentMode() == JalveVio.Bottango.UI.EventsDispatcherManager.Mode.Animate)
        {
            // Built on the first change of a drag and reset to null in OnColorDragEnded. A part
            // with no dimensional track, or no keyframe at the selected frame, has nothing to
            // capture. Example: three parts, two with a keyframe at the frame, gives one ignored
            // part, so a state is still created for the other two.
            if(animatablesToIgnoreModifiedKeyframeCommandState == null)
            {
                animatablesToIgnoreModifiedKeyframeCommandState = new List<IAnimatable>();
                foreach (IColorableAnimatable colorable in currentColorables)
                {
                    DimensionalAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(colorable.Animatable) as DimensionalAnimationTrack;
                    if (track == null)
                    {
                        animatablesToIgnoreModifiedKeyframeCommandState.Add(colorable.Animatable);
                    }
                    else
                    {
                        if (track.GetKeyframesFromFrame(AnimationManager.Instance.SelectedFrame).Count == 0)
                        {
                            animatablesToIgnoreModifiedKeyframeCommandState.Add(colorable.Animatable);
                        }
                    }
                }

                // When every part is ignored there are no keyframes to capture, so no edit state
                // is made for the rest of the drag.
                if (animatablesToIgnoreModifiedKeyframeCommandState.Count == currentColorables.Count)
                {
                    doNotCreateModifiedCommandState = true;
                }
            }

            // The first change of a drag captures the starting keyframes; later changes only call
            // Recapture on the same state.
            if(!doNotCreateModifiedCommandState && dimensionalKeyframeEditedCommandState == null)
            {
                List<MovementKeyframe> keyframesToCapture = new List<MovementKeyframe>();
                foreach (IColorableAnimatable colorable in currentColorables)
                {
                    if(!animatablesToIgnoreModifiedKeyframeCommandState.Contains(colorable.Animatable))
                    {
                        DimensionalAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(colorable.Animatable) as DimensionalAnimationTrack;
                        List<MovementKeyframe> movementKeyframes = new List<MovementKeyframe>();
                        foreach (var item in track.GetKeyframesFromFrame(AnimationManager.Instance.SelectedFrame))
                        {
                            movementKeyframes.Add(item as MovementKeyframe);
                        }
                        keyframesToCapture.AddRange(movementKeyframes);
                    }
                }
                dimensionalKeyframeEditedCommandState = new DimensionalKeyframeEditedCommandState(keyframesToCapture);
            }
            else if (!doNotCreateModifiedCommandState && dimensionalKeyframeEditedCommandState != null)
            {
                dimensionalKeyframeEditedCommandState.Recapture();
            }
        }

        // Instant and uncurved, so the part snaps to the color while dragging; forced, so a repeat
        // of the same color is still sent.
        Jogger.SendJog(new Jogger.JogParams(targets) { forceIfAlreadyAtTarget = true, instant = true, curved = false });

        if (JalveVio.Bottango.UI.EventsDispatcherManager.Instance.GetCurrentMode() == JalveVio.Bottango.UI.EventsDispatcherManager.Mode.Animate)
        {
            // Only in Animate mode does the jog announce that it may become a keyframe.
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets));
        }
        ignoreColorEvent = false;
    }

    private void UpdateCurrentSelectedColorables(List<ISelectable> selectedItems)
    {
        currentColorables = new List<IColorableAnimatable>();
        foreach (ISelectable selectable in selectedItems)
        {
            if (selectable is IColorableAnimatable && selectable is IAnimatable)
            {
                currentColorables.Add(selectable as IColorableAnimatable);
            }
        }
    }

    /// <summary>
    /// Returns the color shared by every selected part, or null when nothing is selected or any
    /// part differs. Example: red, red, blue stops at the third item and yields null, which
    /// UpdateColorBasedOnSelectables shows as mixed.
    /// </summary>
    private Color? GetColorForSelection()
    {
        if (currentColorables.Count == 0)
        {
            return null;
        }

        Color firstFoundColor = ColorDriverTargetUtil.DimensionalTargetToColor((currentColorables[0] as IAnimatable).GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget);
        bool isSingleColor = true;
        for (int i = 1; i < currentColorables.Count; i++)
        {
            Color compareColor = ColorDriverTargetUtil.DimensionalTargetToColor((currentColorables[i] as IAnimatable).GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget);

            if (compareColor != firstFoundColor)
            {
                isSingleColor = false;
                break;
            }
        }

        if (isSingleColor)
        {
            return firstFoundColor;
        }
        return null;
    }

    private void UpdateColorBasedOnSelectables()
    {
        Color? currentColor = GetColorForSelection();

        // Set around the picker writes so that they do not come back through OnColorChanged as
        // jogs.
        ignoreColorEvent = true;
        if (currentColor.HasValue)
        {
            selectedColorImage.gameObject.SetActive(true);
            mixedColorSelection.gameObject.SetActive(false);
            selectedColorImage.color = currentColor.Value;
            colorPicker.CurrentColor = currentColor.Value;
        }
        else
        {
            selectedColorImage.gameObject.SetActive(false);
            mixedColorSelection.gameObject.SetActive(true);
            // With mixed colors or no colorable parts, the picker falls back to white.
            colorPicker.CurrentColor = Color.white;
        }
        ignoreColorEvent = false;
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ScrubToPlaytime ||
            baseEvent is UIEvent_AnimationKeyframesAddedToTrack ||
            baseEvent is UIEvent_AnimationKeyframesChanged ||
            baseEvent is UIEvent_AnimationKeyframesRemovedFromTrack ||
            baseEvent is UIEvent_AnimationFrameSelectionChanged)
        {
            // During a jog sent from OnColorChanged, only the swatch and the mixed marker are
            // refreshed, so the picker value under the user's drag is not overwritten.
            if(!ignoreColorEvent)
            {
                UpdateColorBasedOnSelectables();
            }
            else
            {
                Color? currentColor = GetColorForSelection();
                if (currentColor.HasValue)
                {
                    selectedColorImage.gameObject.SetActive(true);
                    mixedColorSelection.gameObject.SetActive(false);
                    selectedColorImage.color = currentColor.Value;
                }
                else
                {
                    selectedColorImage.gameObject.SetActive(false);
                    mixedColorSelection.gameObject.SetActive(true);
                }
            }
        }


        if (baseEvent is UIEvent_UndoStackChanged)
        {
            UIEvent_UndoStackChanged undoEvent = baseEvent as UIEvent_UndoStackChanged;
            switch (undoEvent.stackChangeType)
            {
                case UIEvent_UndoStackChanged.StackChangeType.Apply:
                case UIEvent_UndoStackChanged.StackChangeType.Revert:
                    {
                        // Undo or redo of a keyframe add, remove or edit, alone or inside a
                        // wrapper, can change the shown color, so the panel refreshes.
                        if (StudioUndo.CommandStateIsOrContainsType<KeyframesAddedCommandState>(undoEvent.commandState) ||
                            StudioUndo.CommandStateIsOrContainsType<KeyframesRemovedCommandState>(undoEvent.commandState) ||
                            StudioUndo.CommandStateIsOrContainsType<KeyframeEditedCommandState>(undoEvent.commandState))
                        {
                            UpdateColorBasedOnSelectables();
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Prevents a second undo collapse from opening; cleared only in OnColorDragEnded.
    /// </summary>
    bool colorDragStarted = false;

    public void OnColorDragBegan()
    {
        if(colorDragStarted)
        {
            return;
        }

        colorDragStarted = true;

        // Undo collapsing applies only in Animate mode, and OnColorChanged also captures keyframe
        // state only in that mode.
        if (JalveVio.Bottango.UI.EventsDispatcherManager.Instance.GetCurrentMode() == JalveVio.Bottango.UI.EventsDispatcherManager.Mode.Animate)
        {
            StudioUndo.Instance.BeginCommandCollapse("Color Animated");
        }
    }

    /// <summary>
    /// Resets the per-drag state, then does a final Recapture so the registered state holds the
    /// keyframes as the drag left them. Registering before EndCommandCollapse puts the state into
    /// the open collapse, so it ends up inside the single "Color Animated" wrapper.
    /// </summary>
    public void OnColorDragEnded()
    {
        colorDragStarted = false;
        doNotCreateModifiedCommandState = false;
        animatablesToIgnoreModifiedKeyframeCommandState = null;
        if (dimensionalKeyframeEditedCommandState != null)
        {
            dimensionalKeyframeEditedCommandState.Recapture();
            StudioUndo.Instance.RegisterCommandState(dimensionalKeyframeEditedCommandState);
            dimensionalKeyframeEditedCommandState = null;
        }

        if (JalveVio.Bottango.UI.EventsDispatcherManager.Instance.GetCurrentMode() == JalveVio.Bottango.UI.EventsDispatcherManager.Mode.Animate)
        {
            StudioUndo.Instance.EndCommandCollapse();
        }
    }

    /// <summary>
    /// Lives from the first color change of a drag until OnColorDragEnded registers it.
    /// </summary>
    private DimensionalKeyframeEditedCommandState dimensionalKeyframeEditedCommandState;
    private List<IAnimatable> animatablesToIgnoreModifiedKeyframeCommandState;
    private bool doNotCreateModifiedCommandState = false;
}
