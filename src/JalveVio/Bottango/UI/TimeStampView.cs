/*
 * Draws the timecode ruler for the selected animation clip and converts between positions on it
 * and frames or milliseconds. BuildSizeSteps splits the 0 to 1 zoom slider into ScaleClick ranges,
 * one per frames-per-step option in use. UpdateOnScreenSteps picks the range for the current
 * slider value, lays out step positions and finds which steps the viewport shows. It then respawns
 * markers only for those steps, with spacers standing in for the rest. The rebuilt width is stored
 * in endingContentRectTransformPosition, which every position and time conversion reads, so they
 * depend on the latest rebuild. Redraw runs both steps in order on resize, view mode changes and
 * duration changes, while scrolling and slider moves rerun only the second.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Registers itself as an event responder while enabled; HandleEvent reacts to view mode,
    /// duration, undo and control scheme events.
    /// </summary>
    public class TimeStampView : MonoBehaviour, IEventResponder
    {
        /// <summary>
        /// Templates are cloned per step: template0 for the first half-width marker,
        /// templateStandard for full steps, templateFinal for the closing half-width marker, and
        /// templateSpacer for gaps and the remainder; Configure hides the originals.
        /// </summary>
        [SerializeField]
        GameObject template0, templateStandard, templateFinal, templateSpacer;
        /// <summary>
        /// Moved after the last spawned item on each rebuild; BuildSizeSteps subtracts its width,
        /// dummySpacerSize, from the usable viewport.
        /// </summary>
        [SerializeField]
        GameObject dummySpacer;
        /// <summary>
        /// Shown only in graph view, where useGraphOffset shifts every step position by
        /// graphOffsetSize.
        /// </summary>
        [SerializeField]
        GameObject graphOffsetSpacer;
        [SerializeField] 
        private Transform spawnParent;
        [SerializeField]
        private RectTransform viewPort;
        [SerializeField]
        private RectTransform scrollContent;
        [SerializeField]
        private ScrollRect scrollRect;
        [SerializeField]
        private WorkArea workArea;
        [SerializeField]
        private WorkArea recordArea;
        [SerializeField]
        private GameObject markersParent;
        /// <summary>
        /// Bottom values passed to SetRTBottom for contentTransform, with and without the record
        /// area.
        /// </summary>
        [SerializeField]
        private float contentSizeRecord;
        [SerializeField]
        private float contentSizeNoRecord;
        [SerializeField]
        private RectTransform contentTransform;

        /// <summary>
        /// Subtracted from the view start in GetExactOnScreenTimeRange only.
        /// </summary>
        private const float initialSpacerSize = 15f;
        private const float dummySpacerSize = 30f;
        private const float graphOffsetSize = 55f;
        /// <summary>
        /// Width bounds of one full step: each zoom range grows markers toward maxMarkerSize, and
        /// BuildSizeSteps picks the finest step whose whole clip fits at minMarkerSize.
        /// </summary>
        private const float minMarkerSize = 75f;
        private const float maxMarkerSize = 150f;

        // candidate step sizes in frames, smallest first
        private static readonly int[] framesPerStepOptions = { 1, 2, 5, 10, 15, 30, 60, 150, 450, 900, 1800, 3600, 9000, 18000, 27000, 54000 };

        /// <summary>
        /// Total timeline width for the current step size, excluding the graph offset; it stays 0
        /// until the first rebuild, and the conversion methods scale against it.
        /// </summary>
        private float endingContentRectTransformPosition;
        /// <summary>
        /// Zoom slider value from 0 to 1; 0 fits the whole clip, and 1 is the 1-frame step at its
        /// range's ending size.
        /// </summary>
        private float sliderScaleValue;
        /// <summary>
        /// State of the last rebuild; UpdateOnScreenSteps compares against these and skips
        /// respawning when none has changed.
        /// </summary>
        private ScaleClick prevExpressedScaleClick;
        private int prevFistOnScreenClick;
        private int prevLastOnScreenClick;
        private float prevSliderScaleValue;
        private bool useGraphOffset;
        private bool configured;
        /// <summary>
        /// Viewport width seen by the last BuildSizeSteps; Update redraws when the viewport drifts
        /// from it.
        /// </summary>
        private float lastViewportSize;

        private List<ScaleClick> scaleClicks = new List<ScaleClick>();
        private List<TimeStampMarker> spawnedTimeStampMarkers = new List<TimeStampMarker>();
        private Vector2 lastScreenSize = Vector2.zero;

        /// <summary>
        /// Must run before UpdateScaleSlider has any effect, since that method returns early until
        /// configured is set.
        /// </summary>
        public void Configure()
        {
            template0.SetActive(false);
            templateStandard.SetActive(false);
            templateSpacer.SetActive(false);
            templateFinal.SetActive(false);
            dummySpacer.SetActive(false);
            UpdateRecordAreaVisibility();
            configured = true;
            lastScreenSize = new Vector2(Screen.width, Screen.height);
        }

        private void OnEnable()
        {
            EventsManager.Instance.RegisterResponder(this, true);
        }

        private void OnDestroy()
        {
            // Skips unregistering when no events manager instance exists.
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        /// <summary>
        /// Shows the record area only while the active control scheme is a live animation scheme,
        /// resizing the content to match; a null scheme counts as not live.
        /// </summary>
        private void UpdateRecordAreaVisibility()
        {
            bool isLiveAnimation = ControlSchemeManager.Instance.activeControlScheme != null
                && ControlSchemeManager.Instance.activeControlScheme.controlSchemeType == ControlScheme.ControlSchemeType.LiveAnimation;
            TransformExtensions.SetRTBottom(contentTransform, isLiveAnimation ? contentSizeRecord : contentSizeNoRecord);
            recordArea.gameObject.SetActive(isLiveAnimation);
        }

        /// <summary>
        /// Divides the slider into zoom ranges. The first range uses the coarsest step size that
        /// fits and grows markers from the fitted size to maxMarkerSize. Each later range uses the
        /// next finer option and grows markers from minMarkerSize to maxMarkerSize.
        /// </summary>
        private void BuildSizeSteps()
        {
            float availableSize = viewPort.rect.size.x;
            lastViewportSize = availableSize;
            availableSize -= dummySpacerSize;
            if (useGraphOffset)
            {
                availableSize -= graphOffsetSize;
            }

            int durationInFrames = AnimationManager.Instance.selectedAnimationClip.durationInFrames;

            // find the smallest step size whose markers all fit at minimum size
            int clickCount = framesPerStepOptions.Length - 1;
            // The last option is never tested here; it is the fallback when none of the others
            // fits.
            for (int i = 0; i < framesPerStepOptions.Length - 1; i++)
            {
                if (GetStepCountForSizing(durationInFrames, framesPerStepOptions[i]) * minMarkerSize <= availableSize)
                {
                    clickCount = i;
                    break;
                }
            }
            int framesPerStep = framesPerStepOptions[clickCount];

            // Example: a viewport 1000 wide with no graph offset leaves 970 units. For a 300-frame
            // clip, 15 frames per step needs 20 steps, or 1500 units, which is too wide. Step 30
            // needs 10 steps, 750 <= 970, so clickCount is 5 and the fitted size is 97.
            float fittedMarkerSize = availableSize / GetStepCountForSizing(durationInFrames, framesPerStep);
            // growth is how far the fitted size falls short of maxMarkerSize, as a fraction. The
            // first range is weighted by it against clickCount full ranges. In the example, growth
            // is 0.353, so the first range is about 0.066 wide and each of the five ranges for 15,
            // 10, 5, 2 and 1 frames is about 0.187.
            float growth = 1f - fittedMarkerSize / maxMarkerSize;
            float firstClickRange = growth / (clickCount + growth);
            float clickRange = (1f - firstClickRange) / clickCount;

            scaleClicks = new List<ScaleClick>();
            scaleClicks.Add(new ScaleClick(0f, firstClickRange, fittedMarkerSize, maxMarkerSize, framesPerStep));

            float clickStart = firstClickRange;
            // Finer options follow in descending frame count, so higher slider values zoom closer;
            // the last range ends at 1.
            for (int i = clickCount - 1; i >= 0; i--)
            {
                scaleClicks.Add(new ScaleClick(clickStart, clickStart + clickRange, minMarkerSize, maxMarkerSize, framesPerStepOptions[i]));
                clickStart += clickRange;
            }
        }

        /// <summary>
        /// The scroll delta is ignored; the visible range is recomputed from the content's current
        /// position.
        /// </summary>
        public void HandleScroll(Vector2 scroll)
        {
            UpdateOnScreenSteps();
        }

        /// <summary>
        /// Lays the clip out as steps. Step 0 and the final step are half-width edge markers, steps
        /// between them are full width, and a non-zero remainder adds a partial-width spacer at the
        /// end. Only steps inside the viewport get real markers; off-screen runs collapse into one
        /// start spacer and one end spacer, so the total width is kept.
        /// </summary>
        private void UpdateOnScreenSteps()
        {
            // The content's x goes negative as it scrolls, so its negation is the scrolled
            // distance; the graph offset is added because the step positions below include it.
            float viewStart = RteExtensionMethods.GetPosition(scrollContent, default(CoordinateSystem), false).x * -1f;
            if (viewStart < 0f)
            {
                viewStart = 0f;
            }
            if (useGraphOffset)
            {
                viewStart += graphOffsetSize;
            }
            float viewEnd = viewStart + viewPort.rect.size.x;

            ScaleClick scaleClick = GetScaleClick(sliderScaleValue);
            double stepSize = scaleClick.GetUISize(sliderScaleValue);
            int durationInFrames = AnimationManager.Instance.selectedAnimationClip.durationInFrames;
            float remainderStep = GetNormalizedRemainderStep(durationInFrames, scaleClick.framesPerStep);

            // Count: whole steps, plus step 0, plus the final step for clips over one frame, plus
            // a trailing slot when there is a remainder. Example: 100 frames at 30 per step gives
            // 2 + 1 + 1 + 1 = 5 steps, numbered 0 to 4.
            int stepCount = GetNumWholeSteps(durationInFrames, scaleClick.framesPerStep);
            stepCount++;
            if (durationInFrames > 1)
            {
                stepCount++;
            }
            if (remainderStep > 0f)
            {
                stepCount++;
            }

            Dictionary<int, double> stepPositions = new Dictionary<int, double>();
            double position = 0d;
            if (useGraphOffset)
            {
                position += graphOffsetSize;
            }
            // In the 100-frame example, the positions in steps are 0, 0.5, 1.5, 2.5 and 3.0; the
            // half advances after step 0 and after step stepCount-2 match the half-width edge
            // markers.
            for (int step = 0; step < stepCount; step++)
            {
                stepPositions.Add(step, position);
                if (step == 0)
                {
                    position += stepSize / 2d;
                }
                else if (remainderStep > 0f)
                {
                    if (step == stepCount - 2)
                    {
                        position += stepSize / 2d;
                    }
                    else
                    {
                        position += stepSize;
                    }
                }
                else
                {
                    position += stepSize;
                }
            }

            // firstOnScreen is the step whose span contains viewStart, falling back to the last
            // step. lastOnScreen is the step before the first position past viewEnd, or the last
            // step if there is none.
            bool foundFirst = false;
            int firstOnScreen = 0;
            bool foundLast = false;
            int lastOnScreen = 0;
            for (int step = 0; step < stepCount; step++)
            {
                if (!foundFirst)
                {
                    if (step < stepCount - 1)
                    {
                        if (stepPositions[step] <= viewStart && stepPositions[step + 1] > viewStart)
                        {
                            firstOnScreen = step;
                            foundFirst = true;
                        }
                    }
                    else
                    {
                        firstOnScreen = step;
                        foundFirst = true;
                    }
                }
                if (foundFirst && !foundLast)
                {
                    if (step < stepCount - 1)
                    {
                        if (stepPositions[step] > viewEnd)
                        {
                            lastOnScreen = step - 1;
                            foundLast = true;
                        }
                    }
                    else
                    {
                        lastOnScreen = step;
                        foundLast = true;
                    }
                }
            }

            // A slider or zoom range change also sets zoomChanged, which sends
            // UIEvent_AnimationTimeFrameZoomChanged after the rebuild; a scroll that keeps the
            // same visible steps returns below without touching markers.
            bool needsRebuild = false;
            bool zoomChanged = false;
            if (prevFistOnScreenClick != firstOnScreen)
            {
                needsRebuild = true;
            }
            if (prevLastOnScreenClick != lastOnScreen)
            {
                needsRebuild = true;
            }
            if (prevExpressedScaleClick != scaleClick)
            {
                needsRebuild = true;
                zoomChanged = true;
            }
            if (!Mathf.Approximately(prevSliderScaleValue, sliderScaleValue))
            {
                needsRebuild = true;
                zoomChanged = true;
            }

            if (!needsRebuild)
            {
                return;
            }

            // Every rebuild destroys all previous markers and spacers and spawns fresh ones; their
            // spawn order becomes their child order under spawnParent.
            for (int i = 0; i < spawnedTimeStampMarkers.Count; i++)
            {
                Destroy(spawnedTimeStampMarkers[i].gameObject);
            }
            spawnedTimeStampMarkers = new List<TimeStampMarker>();

            bool startSpacerSpawned = false;
            bool endSpacerSpawned = false;
            for (int step = 0; step < stepCount; step++)
            {
                GameObject template = templateStandard;
                double markerSize = stepSize;
                bool isEdge = false;

                if (step == 0)
                {
                    template = template0;
                    markerSize /= 2d;
                    isEdge = true;
                }

                // With a remainder, the last slot is skipped here and replaced by the remainder
                // spacer after the loop. Step stepCount-2 becomes the final marker, labelled a
                // whole step count below the duration (90 in the 100-frame example).
                if (remainderStep > 0f)
                {
                    if (step == stepCount - 2)
                    {
                        template = templateFinal;
                        markerSize /= 2d;
                        isEdge = true;
                    }
                    else if (step == stepCount - 1)
                    {
                        continue;
                    }
                }
                else if (step == stepCount - 1)
                {
                    template = templateFinal;
                    markerSize /= 2d;
                    isEdge = true;
                }

                // Step 1 is the first non-edge step, so this spacer covers steps 1 to
                // firstOnScreen-1. When firstOnScreen is 1 it has zero width, and when
                // firstOnScreen is 0 none is spawned.
                if (!isEdge && step <= firstOnScreen && !startSpacerSpawned)
                {
                    double spacerSize = (firstOnScreen - step) * stepSize;
                    GameObject spacerObject = Instantiate(templateSpacer, spawnParent);
                    spacerObject.name = "startSpacer";
                    spacerObject.SetActive(true);
                    TimeStampMarker spacer = spacerObject.GetComponent<TimeStampMarker>();
                    spacer.UpdateSize((float)spacerSize);
                    spawnedTimeStampMarkers.Add(spacer);
                    startSpacerSpawned = true;
                }

                // Covers every full step from here to the final marker. Example: 11 steps with no
                // remainder and lastOnScreen 4 gives, at step 5, 11 - 5 - 1 = 5 steps (5 to 9).
                // With a remainder, the skipped trailing slot is subtracted too.
                if (!isEdge && step > lastOnScreen && !endSpacerSpawned)
                {
                    int remainingSteps = stepCount - step - 1;
                    if (remainderStep > 0f)
                    {
                        remainingSteps--;
                    }
                    double spacerSize = remainingSteps * stepSize;
                    GameObject spacerObject = Instantiate(templateSpacer, spawnParent);
                    spacerObject.name = "endSpacer";
                    spacerObject.SetActive(true);
                    TimeStampMarker spacer = spacerObject.GetComponent<TimeStampMarker>();
                    spacer.UpdateSize((float)spacerSize);
                    spawnedTimeStampMarkers.Add(spacer);
                    endSpacerSpawned = true;
                }

                // Edge markers always spawn, so the start and end labels exist even when scrolled
                // out of view.
                bool spawnMarker = isEdge || (step >= firstOnScreen && step <= lastOnScreen);
                if (spawnMarker)
                {
                    GameObject markerObject = Instantiate(template, spawnParent);
                    markerObject.SetActive(true);
                    TimeStampMarker marker = markerObject.GetComponent<TimeStampMarker>();
                    // Labels are frame counts, the step number times framesPerStep, formatted by
                    // TimecodeTextHelper.
                    marker.Configure(TimecodeTextHelper.FramesToString(step * scaleClick.framesPerStep), (float)markerSize);
                    spawnedTimeStampMarkers.Add(marker);
                }
            }

            // The remainder spacer is the fractional step times the step size, so 10 leftover
            // frames at 30 per step add a third of a step.
            if (remainderStep > 0f)
            {
                GameObject remainderObject = Instantiate(templateSpacer, spawnParent);
                remainderObject.SetActive(true);
                TimeStampMarker remainder = remainderObject.GetComponent<TimeStampMarker>();
                float uiSize = scaleClick.GetUISize(sliderScaleValue);
                remainder.UpdateSize(remainderStep * uiSize);
                spawnedTimeStampMarkers.Add(remainder);
            }

            // Keeps the dummy spacer right after the last spawned item.
            dummySpacer.transform.SetSiblingIndex(spawnedTimeStampMarkers[spawnedTimeStampMarkers.Count - 1].transform.GetSiblingIndex() + 1);
            dummySpacer.SetActive(true);

            prevExpressedScaleClick = scaleClick;
            prevSliderScaleValue = sliderScaleValue;
            prevFistOnScreenClick = firstOnScreen;
            prevLastOnScreenClick = lastOnScreen;

            // Moved after the rebuilt markers in sibling order, with markersParent placed last.
            workArea.gameObject.transform.SetSiblingIndex(spawnParent.childCount);
            recordArea.gameObject.transform.SetSiblingIndex(spawnParent.childCount);
            markersParent.transform.SetSiblingIndex(spawnParent.childCount);
            // Forces the layout now so sizes and positions are current this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(spawnParent as RectTransform);

            // Stores the full timeline width for the conversion methods, e.g. 10 steps at 97 units
            // is 970.
            endingContentRectTransformPosition = GetStepCountForSizing(AnimationManager.Instance.selectedAnimationClip.durationInFrames, prevExpressedScaleClick.framesPerStep) * (float)stepSize;

            if (zoomChanged)
            {
                EventsManager.Instance.SendEvent(new UIEvent_AnimationTimeFrameZoomChanged());
            }
        }

        /// <summary>
        /// Fraction of a step left over after whole steps, from 0 up to but not including 1: 100
        /// frames at 30 per step leaves 10/30 = 0.333.
        /// </summary>
        private float GetNormalizedRemainderStep(int framesDuration, int framesPerStep)
        {
            return (float)(framesDuration % framesPerStep) / framesPerStep;
        }

        /// <summary>
        /// Number of full-width steps between the two half-width edges: floor(duration /
        /// framesPerStep) - 1, never below 0. For example, 300 frames at 30 gives 9.
        /// </summary>
        private int GetNumWholeSteps(int framesDuration, int framesPerStep)
        {
            int wholeSteps = Mathf.FloorToInt((float)framesDuration / framesPerStep) - 1;
            if (wholeSteps < 0)
            {
                wholeSteps = 0;
            }
            return wholeSteps;
        }

        /// <summary>
        /// Timeline width in step units: full steps, the two half edges and the remainder. So 300
        /// frames at 30 is 10, and 100 frames at 30 is 3.333, matching the width
        /// UpdateOnScreenSteps spawns.
        /// </summary>
        private float GetStepCountForSizing(int framesDuration, int framesPerStep)
        {
            int wholeSteps = GetNumWholeSteps(framesDuration, framesPerStep);
            float firstHalfStep = 0.5f;
            float lastHalfStep = 0.5f;
            float remainder = GetNormalizedRemainderStep(framesDuration, framesPerStep);
            return wholeSteps + firstHalfStep + lastHalfStep + remainder;
        }

        /// <summary>
        /// Exact 0 and 1 map to the first and last ranges; otherwise the range with min &lt; value
        /// &lt;= max wins, and a value in no range returns null.
        /// </summary>
        private ScaleClick GetScaleClick(float sliderScaleVal)
        {
            if (Mathf.Approximately(sliderScaleVal, 0f))
            {
                return scaleClicks[0];
            }
            if (Mathf.Approximately(sliderScaleVal, 1f))
            {
                return scaleClicks[scaleClicks.Count - 1];
            }
            foreach (ScaleClick scaleClick in scaleClicks)
            {
                if (sliderScaleVal > scaleClick.minNormalizedScale && sliderScaleVal <= scaleClick.maxNormalizedScale)
                {
                    return scaleClick;
                }
            }
            return null;
        }

        /// <summary>
        /// Ignored until Configure has run; it stores the slider value and reuses the current zoom
        /// ranges without rebuilding them.
        /// </summary>
        public void UpdateScaleSlider(float value)
        {
            if (!configured)
            {
                return;
            }
            sliderScaleValue = value;
            UpdateOnScreenSteps();
        }

        /// <summary>
        /// Goes through milliseconds: position to playtime, then playtime to a frame at the clip's
        /// FPS.
        /// </summary>
        public int GetFrameFromRectTransformPosition(float rectTransformPosition)
        {
            return AnimationTimeUtils.MSToFrame(GetPlaytimeFromRectTransformPosition(rectTransformPosition), AnimationManager.Instance.selectedAnimationClip.FPS);
        }

        /// <summary>
        /// Removes the graph offset, clamps to 0 and the full duration, and rounds to a whole
        /// frame. Example: with width 1000, position 250 and 300 frames, the fraction is 0.25,
        /// giving frame 75, which is then converted to milliseconds.
        /// </summary>
        public long GetPlaytimeFromRectTransformPosition(float rectTransformPosition)
        {
            if (useGraphOffset)
            {
                rectTransformPosition -= graphOffsetSize;
            }
            int durationInFrames = AnimationManager.Instance.selectedAnimationClip.durationInFrames;
            long durationMS = AnimationTimeUtils.FrameToMS(durationInFrames, AnimationManager.Instance.selectedAnimationClip.FPS);
            if (rectTransformPosition <= 0f)
            {
                return 0L;
            }
            if (rectTransformPosition >= endingContentRectTransformPosition)
            {
                return AnimationTimeUtils.FrameToMS(durationInFrames, AnimationManager.Instance.selectedAnimationClip.FPS);
            }
            float normalized = Mathf.InverseLerp(0f, endingContentRectTransformPosition, rectTransformPosition);
            long playtime = AnimationTimeUtils.FrameToMS((int)Math.Round(durationInFrames * normalized), AnimationManager.Instance.selectedAnimationClip.FPS);
            if (playtime < 0L)
            {
                playtime = 0L;
            }
            if (playtime > durationMS)
            {
                playtime = durationMS;
            }
            return playtime;
        }

        /// <summary>
        /// Unlike the clamped version, positions before 0 or past the timeline give negative or
        /// over-duration times; GetExactOnScreenTimeRange uses it for its view edges.
        /// </summary>
        public long GetUnclampedPlayfromFromRectTransformPosition(float rectTransformPosition)
        {
            if (useGraphOffset)
            {
                rectTransformPosition -= graphOffsetSize;
            }
            int durationInFrames = AnimationManager.Instance.selectedAnimationClip.durationInFrames;
            float normalized = rectTransformPosition / endingContentRectTransformPosition;
            return AnimationTimeUtils.FrameToMS((int)Math.Round(durationInFrames * normalized), AnimationManager.Instance.selectedAnimationClip.FPS);
        }

        public float GetRectTransformPositionFromFrame(int frame)
        {
            return GetRectTransformPositionFromPlaytime(AnimationTimeUtils.FrameToMS(frame, AnimationManager.Instance.selectedAnimationClip.FPS), true);
        }

        /// <summary>
        /// Maps a playtime back into timeline space without the graph offset. A non-positive clip
        /// duration returns 0, and bound clamps the result to the timeline's ends.
        /// </summary>
        public float GetRectTransformPositionFromPlaytime(long playtime, bool bound = true)
        {
            long durationMS = AnimationTimeUtils.FrameToMS(AnimationManager.Instance.selectedAnimationClip.durationInFrames, AnimationManager.Instance.selectedAnimationClip.FPS);
            if (durationMS <= 0L)
            {
                return 0f;
            }
            float normalized = (float)((double)playtime / durationMS);
            if (bound)
            {
                normalized = Mathf.Clamp01(normalized);
            }
            return normalized * endingContentRectTransformPosition;
        }

        /// <summary>
        /// Fraction along the timeline, from 0 to 1, for a frame.
        /// </summary>
        public float GetNormalizedPositionOfFrame(int frame)
        {
            float position = GetRectTransformPositionFromFrame(frame);
            return Mathf.InverseLerp(0f, endingContentRectTransformPosition, position);
        }

        /// <summary>
        /// BuildSizeSteps must come first, because UpdateOnScreenSteps reads the zoom ranges it
        /// creates.
        /// </summary>
        public void Redraw()
        {
            BuildSizeSteps();
            UpdateOnScreenSteps();
        }

        /// <summary>
        /// At slider 0 the whole clip fits the viewport, so a screen size change forces new zoom
        /// ranges. At any slider value, a viewport width that differs from the one BuildSizeSteps
        /// saw also redraws.
        /// </summary>
        public void Update()
        {
            if (Mathf.Approximately(sliderScaleValue, 0f))
            {
                if (lastScreenSize.x != Screen.width || lastScreenSize.y != Screen.height)
                {
                    lastScreenSize = new Vector2(Screen.width, Screen.height);
                    Redraw();
                    return;
                }
            }
            if (!Mathf.Approximately(RteExtensionMethods.GetSize(viewPort, default(CoordinateSystem)).x, lastViewportSize))
            {
                Redraw();
            }
        }

        /// <summary>
        /// Graph view turns the offset and its spacer on, and dope or simulate views turn them off,
        /// both redrawing. Duration changes redraw, as do undo stack changes that carry a duration
        /// command state with a non-default change type. Control scheme changes only toggle the
        /// record area.
        /// </summary>
        public void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_AnimationViewEnteredGraph)
            {
                useGraphOffset = true;
                graphOffsetSpacer.SetActive(true);
                Redraw();
            }
            else if (baseEvent is UIEvent_AnimationViewEnteredDope || baseEvent is UIEvent_AnimationViewEnteredSimulate)
            {
                useGraphOffset = false;
                graphOffsetSpacer.SetActive(false);
                Redraw();
            }
            else if (baseEvent is UIEvent_AnimationDurationChanged)
            {
                Redraw();
            }
            else if (baseEvent is UIEvent_UndoStackChanged undoStackChanged)
            {
                if (StudioUndo.GetCommandState<AnimationClipDurationChangedCommandState>(undoStackChanged.commandState) != null
                    && undoStackChanged.stackChangeType != default)
                {
                    Redraw();
                }
            }
            else if (baseEvent is UIEvent_ActiveControlSchemeChanged || baseEvent is UIEvent_ActiveControlSchemeViewDetailsChanged)
            {
                UpdateRecordAreaVisibility();
            }
        }

        /// <summary>
        /// Unlike UpdateOnScreenSteps, viewStart is not clamped at 0 here, and the start moves back
        /// by initialSpacerSize, so the times returned can fall outside the clip's duration.
        /// </summary>
        public (long, long) GetExactOnScreenTimeRange()
        {
            float viewStart = RteExtensionMethods.GetPosition(scrollContent, default(CoordinateSystem), false).x * -1f;
            float viewEnd = viewStart + viewPort.rect.size.x;
            viewStart -= initialSpacerSize;
            long startTime = GetUnclampedPlayfromFromRectTransformPosition(viewStart);
            long endTime = GetUnclampedPlayfromFromRectTransformPosition(viewEnd);
            return (startTime, endTime);
        }

        /// <summary>
        /// One zoom range of the slider: between minNormalizedScale and maxNormalizedScale, a full
        /// step grows from startingSize to endingSize at a fixed framesPerStep.
        /// </summary>
        private class ScaleClick
        {
            public float minNormalizedScale;
            public float maxNormalizedScale;
            public float startingSize;
            public float endingSize;
            public int framesPerStep;

            public ScaleClick(float minNormalizedScale, float maxNormalizedScale, float startingSize, float endingSize, int framesPerStep)
            {
                this.minNormalizedScale = minNormalizedScale;
                this.maxNormalizedScale = maxNormalizedScale;
                this.startingSize = startingSize;
                this.endingSize = endingSize;
                this.framesPerStep = framesPerStep;
            }

            /// <summary>
            /// Returns a linear size for a slider value in this range, clamped to the range's ends
            /// by InverseLerp. A 1-frame range whose starting size already reaches endingSize stays
            /// fixed. For example, a 5-frame clip in 970 units fits at 194, above maxMarkerSize, so
            /// zooming no longer changes its size.
            /// </summary>
            public float GetUISize(float normalizedScale)
            {
                if (framesPerStep == 1 && startingSize >= endingSize)
                {
                    return startingSize;
                }
                float t = Mathf.InverseLerp(minNormalizedScale, maxNormalizedScale, normalizedScale);
                return Mathf.Lerp(startingSize, endingSize, t);
            }
        }
    }
}
