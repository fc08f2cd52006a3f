/*
 * Drives the graph mode of the animation keyframe panel: every graphable track, with dimensional
 * tracks split into their internal tracks, gets its own ConsolidatedGraphTrackKeyframesView built
 * from one template. The panel owns the vertical mapping: the yMin and yMax markers become
 * yMinMax, the local heights of movement 0 and 1. It pushes that range into each view on
 * activation, on tab resizes and on scale changes. A normalized Y scale grows two spacers to
 * squeeze the 0..1 band so tangent overshoot fits. After tracks are added, removed or reordered,
 * HandleTracksIndexesChanged restacks the views and relinks their pass-down chain, and adds and
 * removes also refresh the no-tracks warning.
 */
using DG.Tweening;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Ixdevia.UI
{
    public class AnimationKeyframesView_Graph : AnimationKeyframesView
    {
        /// <summary>
        /// Largest flexible height each Y axis spacer gets; Mathf.Lerp clamps the scale, so even a
        /// scale above 1 stops here.
        /// </summary>
        const float MAX_EXPANDED_PERCENT = 0.65f;

        /// <summary>
        /// Movement below the band that ScaleYToShowAllHandles treats as needing full scale: a
        /// lowest tangent tip of -1.5 gives -1.5 / -1.5 = 1.
        /// </summary>
        const float MIN_VISIBLE_MOVEMENT = -1.5f;
        /// <summary>
        /// Movement above the band that needs full scale: a highest tangent tip of 2.5 gives (2.5 -
        /// 1) / (2.5 - 1) = 1.
        /// </summary>
        const float MAX_VISIBLE_MOVEMENT = 2.5f;

        [SerializeField]
        private ConsolidatedGraphTrackKeyframesView viewTemplate;

        /// <summary>
        /// yMin and yMax are markers whose positions, converted into yContainter space, give the
        /// heights stored in yMinMax.
        /// </summary>
        [SerializeField]
        private Transform yMin;
        [SerializeField]
        private Transform yMax;

        [SerializeField]
        private RectTransform yContainter;

        [SerializeField]
        private LayoutElement yAxisTopSpacer;

        [SerializeField]
        private LayoutElement yAxisBottomSpacer;

        [SerializeField]
        private RectTransform yAxisRectTransform;

        /// <summary>
        /// Visible only while the band is squeezed, spanning yMinMax.x to yMinMax.y to mark the
        /// 0..1 range.
        /// </summary>
        [SerializeField]
        private CanvasGroup graphRangeHint;

        [SerializeField]
        private Slider yAxisScaleSlider;

        [SerializeField]
        private GameObject noTracksWarning;

        [SerializeField]
        private Sprite errorableSprite;

        [SerializeField]
        private Sprite solidSprite;
        
        /// <summary>
        /// x and y are the local heights in yContainter of the yMin and yMax markers;
        /// GraphHandleView maps movement 0 to x and 1 to y.
        /// </summary>
        [HideInInspector]
        public Vector2 yMinMax;

        /// <summary>
        /// 0 leaves both spacers collapsed and hides the range hint; larger values squeeze the
        /// band, up to MAX_EXPANDED_PERCENT.
        /// </summary>
        float targetNormalizedYScale = 0;

        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            // A time zoom marks every view dirty without recomputing the Y range.
            if (baseEvent is UIEvent_AnimationTimeFrameZoomChanged)
            {
                UpdateEverything();
            }
            else if (baseEvent is UIEvent_TabContentSizeChange || baseEvent is UIEvent_TabContentSizeChangeTweened)
            {
                // Order matters: UpdateYScaleView rebuilds the axis layout first so the markers
                // sit in their new places before UpdateYMinMaxPositon reads them.
                UpdateYScaleView();
                UpdateYMinMaxPositon();
                UpdateEverything();
            }

            // One command state may contain several change types, so each is tested on its own and
            // more than one branch can run; removing or adding tracks also refreshes the no-tracks
            // warning.
            if (baseEvent is UIEvent_UndoStackChanged undoEvent)
            {
                if (StudioUndo.CommandStateIsOrContainsType<AnimationTracksRemovedCommandState>(undoEvent.commandState))
                {
                    HandleTracksIndexesChanged();
                    noTracksWarning.SetActive(GetTracksToDraw().Count == 0);
                }
                if (StudioUndo.CommandStateIsOrContainsType<AnimationTrackAddedCommandState>(undoEvent.commandState))
                { 
                    HandleTracksIndexesChanged();
                    noTracksWarning.SetActive(GetTracksToDraw().Count == 0);
                }
                if(StudioUndo.CommandStateIsOrContainsType<AnimationTracksIndexesChangedCommandState>(undoEvent.commandState))
                {
                    HandleTracksIndexesChanged();
                }
            }
        }

        public override void DrawSelectedAnimation()
        {
            // Everything to be drawn goes in as added with nothing removed, so views exist before
            // the base draw runs.
            HandleDrawnTracksChanged(GetTracksToDraw(), new());

            base.DrawSelectedAnimation();
        }

        /// <summary>
        /// Restacks the views in the clip's track order, with dimensional tracks expanded to their
        /// internalTracks, and chains their pass-down handlers.
        /// </summary>
        public override void HandleTracksIndexesChanged()
        {
            ConsolidatedGraphTrackKeyframesView topView = null;
            int index = 0;

            List<BotAnimationTrack> orderedBotAnimationTracks = new();
            // Only the clip-level track's IsGraphable is tested here; tracks without a view are
            // skipped below, so order follows the clip while index counts only drawn tracks.
            for (int i = 0; i < AnimationManager.Instance.selectedAnimationClip.animationTracks.Count; i++)
            {
                //becasue of undo we might have new tracks we're not graphing yet
                if (!AnimationManager.Instance.selectedAnimationClip.animationTracks[i].IsGraphable()) { continue; }

                if (AnimationManager.Instance.selectedAnimationClip.animationTracks[i] is DimensionalAnimationTrack)
                {
                    orderedBotAnimationTracks.AddRange((AnimationManager.Instance.selectedAnimationClip.animationTracks[i] as DimensionalAnimationTrack).internalTracks);
                }
                else
                {
                    orderedBotAnimationTracks.Add(AnimationManager.Instance.selectedAnimationClip.animationTracks[i]);
                }
            }

            for (int i = 0; i < orderedBotAnimationTracks.Count; i++)
            {
                if (consolidatedViews.ContainsKey(orderedBotAnimationTracks[i]))
                {
                    var view = consolidatedViews[orderedBotAnimationTracks[i]] as ConsolidatedGraphTrackKeyframesView;
                    //move this view to the top
                    view.transform.SetAsLastSibling();

                    // Each view is moved to the end of the sibling list, so later tracks draw on
                    // top. The bottom view links to boxSelection and each later view to the
                    // clickHandler of the view below: for views A, B, C, A gets boxSelection, B
                    // gets A's, C gets B's.
                    if (topView == null)
                    {
                        view.HandleTrackIndexesChanged(index, boxSelection);
                    }
                    else
                    {
                        view.HandleTrackIndexesChanged(index, topView.clickHandler);
                    }
                    topView = view;

                    // index advances only for tracks that have a view, so it stays contiguous: if
                    // the second of three tracks has no view, the others get 0 and 1.
                    index++;
                }
            }
        }

        private void UpdateEverything()
        {
            foreach (BotAnimationTrack track in consolidatedViews.Keys)
            {
                consolidatedViews[track].SetDirty();
            }
        }

        public override void HandleSetActive()
        {
            base.HandleSetActive();

            // On activation the axis layout is rebuilt and the Y range pushed to every view.
            UpdateYScaleView();
            UpdateYMinMaxPositon();
        }

        /// <summary>
        /// With keyframes selected a viewport click only clears the selection; the base click
        /// handling runs just when nothing is selected.
        /// </summary>
        public override void HandleViewportClick()
        {
            if (StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection.Count == 0) { base.HandleViewportClick(); return; }

            StudioSelectionManager.Instance.KeyframeSelectionSet.ClearSelection();
        }

        /// <summary>
        /// Converts the marker world positions through screen space into yContainter local space,
        /// keeps only y, and hands the pair to every view.
        /// </summary>
        private void UpdateYMinMaxPositon()
        {
            Vector2 minLocalPosition, maxLocalPosition;

            // A null camera is passed to both conversions, which is how Unity handles a
            // screen-space overlay canvas.
            var minScreenPos = RectTransformUtility.WorldToScreenPoint(null, yMin.position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                yContainter,
                minScreenPos,
                null,
                out minLocalPosition);

            var maxScreenPos = RectTransformUtility.WorldToScreenPoint(null, yMax.position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                yContainter,
                maxScreenPos,
                null,
                out maxLocalPosition);

            yMinMax = new Vector2(minLocalPosition.y, maxLocalPosition.y);

            foreach (BotAnimationTrack track in consolidatedViews.Keys)
            {
                (consolidatedViews[track] as ConsolidatedGraphTrackKeyframesView).UpdateYMinMax(yMinMax);
            }
        }

        /// <summary>
        /// Inverse of the drawing mapping, clamped by Mathf.InverseLerp: with yMinMax (100, 300), y
        /// 200 gives 0.5, y 350 gives 1 and y 50 gives 0.
        /// </summary>
        public float GetMovementFromYPositionInRect(float yPositionInRect)
        {
            return Mathf.InverseLerp(yMinMax.x, yMinMax.y, yPositionInRect);
        }

        private void UpdateYScaleView()
        {
            // Mathf.Lerp clamps the scale to 0..1: a scale of 0.5 gives each spacer 0.325 flexible
            // height, and anything from 1 up gives 0.65.
            float flexSpacing = Mathf.Lerp(0.0f, MAX_EXPANDED_PERCENT, targetNormalizedYScale);

            yAxisTopSpacer.flexibleHeight = flexSpacing;
            yAxisBottomSpacer.flexibleHeight = flexSpacing;
            // Forced at once rather than left to the next layout pass, so the marker positions
            // change within this call.
            LayoutRebuilder.ForceRebuildLayoutImmediate(yAxisRectTransform);

            if (flexSpacing > 0.0f)
            {
                // The hint is placed from the yMinMax held at this moment, bottom at x and height
                // y - x.
                graphRangeHint.alpha = 1.0f;

                (graphRangeHint.transform as RectTransform).anchoredPosition = new Vector2(0, yMinMax.x);
                (graphRangeHint.transform as RectTransform).SetHeight(yMinMax.y - yMinMax.x);
            }
            else
            {
                graphRangeHint.alpha = 0.0f;
            }
        }

        /// <summary>
        /// Entry point for a new Y scale: marks every view dirty, then relays out the axis and
        /// recomputes yMinMax, in that order.
        /// </summary>
        public void UpdateTargetYNormalizedScale(float scale)
        {
            targetNormalizedYScale = scale;

            foreach (BotAnimationTrack track in consolidatedViews.Keys)
            {
                consolidatedViews[track].SetDirty();
            }

            UpdateYScaleView();
            UpdateYMinMaxPositon();
        }

        public void ScaleYToShowAllHandles()
        {
            // The extremes start at 0 and 1, so the band always covers the full 0..1 range and the
            // scale is 0 when every tangent tip fits inside it.
            float minMov = 0;
            float maxMov = 1;

            foreach (BotAnimationTrack track in consolidatedViews.Keys)
            {
                foreach (var handleView in (consolidatedViews[track] as ConsolidatedGraphTrackKeyframesView).GetAllCurrentHandleView())
                {
                    // A tip counts only if it is drawn: a linear side or a missing neighbour
                    // keyframe resets it to 0, inside the band, so it cannot widen the range.
                    float inTanPos = handleView.keyframe.Movement + handleView.keyframe.InTangent.Y;
                    if (handleView.keyframe.HandleType == MovementKeyframe.KeyframeHandleType.LinearIn ||
                        handleView.keyframe.HandleType == MovementKeyframe.KeyframeHandleType.LinearBoth)
                    {
                        inTanPos = 0;
                    }
                    if (handleView.keyframe.animationTrack.GetKeyframeBeforeKeyframe(handleView.keyframe) == null)
                    {
                        inTanPos = 0;
                    }

                    float outTanPos = handleView.keyframe.Movement + handleView.keyframe.OutTangent.Y;
                    if (handleView.keyframe.HandleType == MovementKeyframe.KeyframeHandleType.LinearOut ||
                        handleView.keyframe.HandleType == MovementKeyframe.KeyframeHandleType.LinearBoth)
                    {
                        outTanPos = 0;
                    }
                    if (handleView.keyframe.animationTrack.GetKeyframeAfterKeyframe(handleView.keyframe) == null)
                    {
                        outTanPos = 0;
                    }

                    if (inTanPos > maxMov)
                    {
                        maxMov = inTanPos;
                    }
                    if (outTanPos > maxMov)
                    {
                        maxMov = outTanPos;
                    }

                    if (inTanPos < minMov)
                    {
                        minMov = inTanPos;
                    }
                    if (outTanPos < minMov)
                    {
                        minMov = outTanPos;
                    }
                }

                // The scale is the larger of the two overshoots: maxMov 1.75 gives 0.75 / 1.5 =
                // 0.5, minMov -0.3 gives -0.3 / -1.5 = 0.2, so 0.5 is used.
                float targetScale = 0;
                if (maxMov > 1)
                {
                    float percentDownMovement = (maxMov - 1) / (MAX_VISIBLE_MOVEMENT - 1);
                    if (percentDownMovement > targetScale)
                    {
                        targetScale = percentDownMovement;
                    }
                }
                if (minMov < 0)
                {
                    float percentDownMovement = minMov / MIN_VISIBLE_MOVEMENT;
                    if (percentDownMovement > targetScale)
                    {
                        targetScale = percentDownMovement;
                    }
                }

                // This runs inside the per-track loop with the running extremes, so the last call
                // covers all tracks; with no views nothing is applied.
                UpdateTargetYNormalizedScale(targetScale);
                yAxisScaleSlider.value = targetScale;
            }
        }

        /// <summary>
        /// Soloed tracks in order, with dimensional ones replaced by their graphable tracks from
        /// animationPanel and other non-graphable tracks dropped.
        /// </summary>
        protected override List<BotAnimationTrack> GetTracksToDraw()
        {
            var orderedBotAnimationTracks = new List<BotAnimationTrack>();
            foreach (var track in GetSoloedTracks())
            {
                if (track is DimensionalAnimationTrack)
                {
                    foreach (var internalTrack in animationPanel.GetTracksForDimensionalTrack(track as DimensionalAnimationTrack))
                    {
                        if (!internalTrack.IsGraphable()) { continue; }
                        orderedBotAnimationTracks.Add(internalTrack);
                    }
                }
                else
                {
                    if (!track.IsGraphable()) { continue; }
                    orderedBotAnimationTracks.Add(track);
                }
            }
            return orderedBotAnimationTracks;
        }

        protected override void HandleSoloChanged(List<BotAnimationTrack> addedTracks, List<BotAnimationTrack> removedTracks, List<BotAnimationTrack> soloedTracks)
        {
            //Track handle soloing and removing separately, since we don't want to load and unload data from same tracks unnecessarily
            List<BotAnimationTrack> singleAddedTracks = new();
            // No graphability test happens here; HandleDrawnTracksChanged filters the expanded
            // lists.
            List<BotAnimationTrack> singleRemovedTracks = new();

            foreach (var track in addedTracks)
            {
                if (track is DimensionalAnimationTrack)
                {
                    singleAddedTracks.AddRange(animationPanel.GetTracksForDimensionalTrack(track as DimensionalAnimationTrack));
                }
                else
                {
                    singleAddedTracks.Add(track);
                }
            }
            foreach (var track in removedTracks)
            {
                if (track is DimensionalAnimationTrack)
                {
                    singleRemovedTracks.AddRange(animationPanel.GetTracksForDimensionalTrack(track as DimensionalAnimationTrack));
                }
                else
                {
                    singleRemovedTracks.Add(track);
                }
            }

            HandleDrawnTracksChanged(singleAddedTracks, singleRemovedTracks);
        }

        protected override void CreateConsolidatedTrackView(BotAnimationTrack animationTrack)
        {
            base.CreateConsolidatedTrackView(animationTrack);
            // Only a track the base actually gave a view gets the track assigned and the current
            // yMinMax, so a new view lines up with the existing axis.
            if (consolidatedViews.ContainsKey(animationTrack))
            {
                (consolidatedViews[animationTrack] as ConsolidatedGraphTrackKeyframesView).SetAnimationTrack(animationTrack);
                (consolidatedViews[animationTrack] as ConsolidatedGraphTrackKeyframesView).UpdateYMinMax(yMinMax);
            }
        }

        /// <summary>
        /// Expands and filters both lists, tears down removed views before creating added ones,
        /// then restacks and relinks every view.
        /// </summary>
        protected override void HandleDrawnTracksChanged(List<BotAnimationTrack> addedTracks, List<BotAnimationTrack> removedTracks)
        {
            List<BotAnimationTrack> singleAddedTracks = new();
            List<BotAnimationTrack> singleRemovedTracks = new();

            foreach (var track in addedTracks)
            {
                if (track.IsGraphable())
                {
                    if (track is DimensionalAnimationTrack)
                    {
                        singleAddedTracks.AddRange(animationPanel.GetTracksForDimensionalTrack(track as DimensionalAnimationTrack));
                    }
                    else
                    {
                        singleAddedTracks.Add(track);
                    }
                }
            }
            foreach (var track in removedTracks)
            {
                if (track.IsGraphable())
                {
                    if (track is DimensionalAnimationTrack)
                    {
                        singleRemovedTracks.AddRange(animationPanel.GetTracksForDimensionalTrack(track as DimensionalAnimationTrack));
                    }
                    else
                    {
                        singleRemovedTracks.Add(track);
                    }
                }
            }
            foreach (var track in singleRemovedTracks)
            {
                RemoveConsolidatedTrackView(track);
            }

            foreach (var track in singleAddedTracks)
            {
                CreateConsolidatedTrackView(track);
            }

            HandleTracksIndexesChanged();

            //added because of my magic omnipotent way of handling background clicks
            noTracksWarning.SetActive(GetTracksToDraw().Count == 0);
        }

        /// <summary>
        /// Every track uses the same template, whatever track is passed in.
        /// </summary>
        protected override GameObject GetTemplate(BotAnimationTrack track)
        {
            return viewTemplate.gameObject;
        }
    }
}
