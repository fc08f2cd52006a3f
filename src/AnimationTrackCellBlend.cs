/*
 * Shows and edits one animation track row for a blend animatable that has either one or two
 * animatable dimensions. Configure must run first, because it stores the animatable that every
 * other member casts, saves the keyframe image colors and picks the one- or two-dimensional
 * layout. Each input field reads its dimension from the track's dimensional driver target at the
 * selected frame. Setting a value rebuilds the whole dimensional target with only that dimension
 * replaced, then jogs it. The view-mode overrides switch graph backgrounds and keyframe colors,
 * and Update raises an event when a keyframe center crosses the mask bounds.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

public class AnimationTrackCellBlend : AnimationTrackCell
{
    public GameObject parent1D;
    public GameObject parent2D;
    public StudioFloatInputField movementInputFieldX;
    public StudioFloatInputField movementInputFieldY1D;
    public StudioFloatInputField movementInputFieldY2D;
    public Image graphMovementBackgroundX;
    public Image graphMovementBackgroundY1D;
    public Image graphMovementBackgroundY2D;
    public Image kfx1;
    public Image kfx2;
    public Image kfy2d1;
    public Image kfy2d2;

    IAnimatable animatable;


    public RectTransform keyframeCenterX;
    public RectTransform keyframeCenterY2D;

    /// <summary>
    /// Both flags start true, so the first event for an axis fires only when its keyframe center is
    /// found above the mask bounds.
    /// </summary>
    private bool inMaskBoundsX = true;
    private bool inMaskBoundsY = true;

    /// <summary>
    /// Saved from kfx1 and kfx2 in Configure; SetDope puts them back on the X and the Y keyframe
    /// images after UpdateColors has recolored them.
    /// </summary>
    private Color originalColor1;
    private Color originalColor2;
    public override void Configure(TonicTreeViewItem item)
	{
		// Every other member casts this field to IDimensionalAnimatable, Part or PoseBlend.
		animatable = ((AnimationTrackCellTreeViewItemData)item.data).track.animatable;

		originalColor1 = kfx1.color;
		originalColor2 = kfx2.color;

        base.Configure(item);


		trackName.text = (animatable as Part).Name;

		// With one animatable dimension, only the Y field is bound, to the first animatable
		// dimension index, and the expand icon is hidden.
		if ((animatable as IDimensionalAnimatable).GetNumberOfAnimatableDimensions() == 1)
		{
            parent1D.SetActive(true);
			parent2D.SetActive(false);

            ConfigureInputField(movementInputFieldY1D, (animatable as IDimensionalAnimatable).GetAnimatableDimensionIndexes()[0]);

			expandImageGO.SetActive(false);
		}
		else
		{
            // Only the two-dimensional layout parent is shown in the two-dimensional case; only the X and Y fields
            // are configured here.
            parent1D.SetActive(false);
            parent2D.SetActive(true);

			// The indexes from GetAnimatableDimensionIndexes are used as positions both in the
			// full targetMovements list and in internalTracks, so they need not be 0 and 1.
			ConfigureInputField(movementInputFieldX, (animatable as IDimensionalAnimatable).GetAnimatableDimensionIndexes()[0]);
			ConfigureInputField(movementInputFieldY2D, (animatable as IDimensionalAnimatable).GetAnimatableDimensionIndexes()[1]);

			expandImageGO.SetActive(true);
		}
	}

    /// <summary>
    /// The four callbacks passed to Configure are getter, setter, command start and command edit.
    /// They share the captured local lastInputedTextFloat, which the getter, the setter after a
    /// jog, and focus end all refresh, so the setter can skip a value that was just shown.
    /// </summary>
    private void ConfigureInputField(StudioFloatInputField inputField, int internalIndex)
    {
        float lastInputedTextFloat = GetValueForLastInput(internalIndex);

        inputField.Configure(
            () =>
            {
                if (this.animationTrack.animatable == null)
                {
                    return 0;
                }
                lastInputedTextFloat = GetValueForLastInput(internalIndex);
                return lastInputedTextFloat;
            },
            (newMovement) =>
            {
                // Clamping happens first, so a typed 1.3 is handled as 1 and -0.2 as 0.
                newMovement = Mathf.Clamp(newMovement, 0f, 1f);
                if (this.animationTrack.animatable == null)
                {
                    return;
                }

                //if it's the same as former value, just return
                if (Mathf.Approximately(lastInputedTextFloat, newMovement))
                {
                    return;
                }

                // The selected frame is converted to milliseconds at the clip's FPS, because
                // driver targets are looked up by time.
                DimensionalMovementDriverTarget current = animationTrack.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip.FPS)) as DimensionalMovementDriverTarget;


                var movements = new List<MovementDriverTarget>();

                // The loop runs over the total dimension count, not only the animatable ones, so
                // non-animatable dimensions keep their current values. Example: with 3 total
                // dimensions and internalIndex 1, the list becomes [current 0, new value, current
                // 2].
                for (int i = 0; i < (animatable as IDimensionalAnimatable).GetNumberOfTotalDimensions(); i++)
                {
                    if (i != internalIndex)
                    {
                        movements.Add(current.targetMovements[i]);
                    }
                    else
                    {
                        movements.Add(new MovementDriverTarget(animatable.GetAnimatableDriver(), newMovement));
                    }
                }

                var targets = new List<IAnimatableDriverTarget>() { new DimensionalMovementDriverTarget(animatable.GetAnimatableDriver(), movements) };

                // The same target list is jogged and then broadcast, so listeners for
                // keyframe-eligible jogs see exactly what was sent.
                Jogger.SendJog(targets);


                EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets));

                // This re-reads the track at the selected frame instead of storing newMovement, so
                // the next comparison uses whatever the track now reports.
                lastInputedTextFloat = GetValueForLastInput(internalIndex);
            },
            () =>
            {
                // The keyframe is looked up on the internal track for this dimension; when the
                // frame has none, null is returned and the edit callback does nothing.
                MovementKeyframe keyframe = (animationTrack as DimensionalAnimationTrack).internalTracks[internalIndex].GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) as MovementKeyframe;
                if (keyframe != null)
                {
                    return new MovementKeyframeEditedCommandState(keyframe);
                }
                return null;
            },
            (command, movement) =>
            {
                if (command != null)
                {
                    (command as MovementKeyframeEditedCommandState).newMovement = movement;
                }
            },
            null
        );

        // When the field loses focus, the cached value is synced again so a later entry is
        // compared with the track and not with stale text.
        inputField.OnFocusEnd += () =>
        {
            lastInputedTextFloat = GetValueForLastInput(internalIndex);
        };
    }

    /// <summary>
    /// Rounds to two decimals to match what the field shows, e.g. 0.4567 becomes 0.46.
    /// </summary>
    private float GetValueForLastInput(int internalIndex)
    {
        return (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip.FPS)) as DimensionalMovementDriverTarget).targetMovements[internalIndex].targetMovement, 2);
    }

    protected override void SetDope()
	{
		// Hides the graph backgrounds for the current layout, both X and Y in two dimensions and
		// only Y in one, and restores the saved keyframe colors.
		if ((animatable as IDimensionalAnimatable).GetNumberOfAnimatableDimensions() > 1)
		{
			graphMovementBackgroundY2D.gameObject.SetActive(false);
			graphMovementBackgroundX.gameObject.SetActive(false);
		}
		else
		{
			graphMovementBackgroundY1D.gameObject.SetActive(false);
		}

		kfx1.color = originalColor1;
		kfx2.color = originalColor2;
		kfy2d1.color = originalColor1;
		kfy2d2.color = originalColor2;

		base.SetDope();
	}

	/// <summary>
	/// Shows the same backgrounds that SetDope hides, chosen by the same dimension count.
	/// </summary>
	protected override void SetGraph()
	{
        if ((animatable as IDimensionalAnimatable).GetNumberOfAnimatableDimensions() > 1)
		{
			graphMovementBackgroundY2D.gameObject.SetActive(true);
			graphMovementBackgroundX.gameObject.SetActive(true);
		}
		else
		{
			graphMovementBackgroundY1D.gameObject.SetActive(true);
		}

		base.SetGraph();
	}

	/// <summary>
	/// Returns the vertical position for drawing keyframes of animationTrackForPosition. The track
	/// itself and one-dimensional blends use the base position. Otherwise internal track index 0,
	/// or a track that is not found because GetValueOrDefault turns null into 0, goes on the X row,
	/// and any other track goes on the Y row.
	/// </summary>
	public override float GetKeyframeYLocalOffset(BotAnimationTrack animationTrackForPosition)
	{
		if (animationTrackForPosition == animationTrack)
			return base.GetKeyframeYLocalOffset(animationTrackForPosition);

		if ((animatable as PoseBlend).blendDimensions == PoseBlend.BlendDimensions.OneDimension)
			return base.GetKeyframeYLocalOffset(animationTrackForPosition);
		
		if ((animationTrack as DimensionalAnimationTrack).GetIndexForInternalTrack(animationTrackForPosition as MovementAnimationTrack).GetValueOrDefault() == 0)
			return (transform as RectTransform).anchoredPosition.y + keyframeCenterX.anchoredPosition.y;

		if ((animatable as IDimensionalAnimatable).GetNumberOfAnimatableDimensions() >= 1)
			return (transform as RectTransform).anchoredPosition.y + keyframeCenterY2D.anchoredPosition.y;

		// Reached only when the animatable reports fewer than one animatable dimension.
		return (transform as RectTransform).anchoredPosition.y + keyframeCenter.anchoredPosition.y;

	}

	/// <summary>
	/// All three input rows follow the valid state, whichever layout is active.
	/// </summary>
	public override void UpdateValidState(bool animated)
	{
		base.UpdateValidState(animated);

		movementInputFieldX.transform.parent.gameObject.SetActive(valid);
        movementInputFieldY1D.transform.parent.gameObject.SetActive(valid);
        movementInputFieldY2D.transform.parent.gameObject.SetActive(valid);
	}

	/// <summary>
	/// Returns at once outside graph mode, so dope view keeps the colors that SetDope restored.
	/// Two-dimensional blends take colors from internal tracks 0 and 1: the secondary color for
	/// each axis background, and primary and secondary for that axis's two keyframe images.
	/// </summary>
	public override void UpdateColors()
	{
		if (!tracksView.animationPanel.InGraph)
			return;

		if ((animatable as PoseBlend).blendDimensions == PoseBlend.BlendDimensions.OneDimension)
		{
			base.UpdateColors();
			return;
		}

		BotAnimationTrack track0 = (animationTrack as DimensionalAnimationTrack).internalTracks[0];
		BotAnimationTrack track1 = (animationTrack as DimensionalAnimationTrack).internalTracks[1];
		
		AnimationTrackColors.TrackColors colors0 = colorsProvider.GetTrackColorsForTrack(track0);
		AnimationTrackColors.TrackColors colors1 = colorsProvider.GetTrackColorsForTrack(track1);

		graphMovementBackgroundX.color = colors0.secondary;
		graphMovementBackgroundY2D.color = colors1.secondary;

		kfx1.color = colors0.primary;
		kfx2.color = colors0.secondary;
		kfy2d1.color = colors1.primary;
		kfy2d2.color = colors1.secondary;
	}

	/// <summary>
	/// Events fire only on a change of state. A keyframe center counts as in bounds while its world
	/// y is below the mask transform's y. One dimension uses the inherited inMaskBounds flag and
	/// reports internal track 1; two dimensions track X for internal track 0 and Y for internal
	/// track 1 with separate flags.
	/// </summary>
	protected override void Update()
	{
		if ((animatable as IDimensionalAnimatable).GetNumberOfAnimatableDimensions() == 1)
		{
			if (keyframeCenter.transform.position.y < maskBoundsTransform.position.y)
			{
				//local in bounds
				if (!inMaskBounds)
				{
					EventsManager.Instance.SendEvent(new UIEvent_TrackChangedInMaskBounds((animationTrack as DimensionalAnimationTrack).internalTracks[1], true));
					inMaskBounds = true;
				}
			}
			else
			{
				//local above bounds
				if (inMaskBounds)
				{
					EventsManager.Instance.SendEvent(new UIEvent_TrackChangedInMaskBounds((animationTrack as DimensionalAnimationTrack).internalTracks[1], false));
					inMaskBounds = false;
				}
			}
		}
		else
		{
			if (keyframeCenterX.transform.position.y < maskBoundsTransform.position.y)
			{
				//local in bounds
				if (!inMaskBoundsX)
				{
					EventsManager.Instance.SendEvent(new UIEvent_TrackChangedInMaskBounds((animationTrack as DimensionalAnimationTrack).internalTracks[0], true));
					inMaskBoundsX = true;
				}
			}
			else
			{
				//local above bounds
				if (inMaskBoundsX)
				{
					EventsManager.Instance.SendEvent(new UIEvent_TrackChangedInMaskBounds((animationTrack as DimensionalAnimationTrack).internalTracks[0], false));
					inMaskBoundsX = false;
				}
			}

			if (keyframeCenterY2D.transform.position.y < maskBoundsTransform.position.y)
			{
				//local in bounds
				if (!inMaskBoundsY)
				{
					EventsManager.Instance.SendEvent(new UIEvent_TrackChangedInMaskBounds((animationTrack as DimensionalAnimationTrack).internalTracks[1], true));
					inMaskBoundsY = true;
				}
			}
			else
			{
				//local above bounds
				if (inMaskBoundsY)
				{
					EventsManager.Instance.SendEvent(new UIEvent_TrackChangedInMaskBounds((animationTrack as DimensionalAnimationTrack).internalTracks[1], false));
					inMaskBoundsY = false;
				}
			}
		}
		
	}
}
