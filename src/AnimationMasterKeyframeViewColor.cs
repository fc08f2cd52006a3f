/*
 * Draws a bar from one keyframe of a dimensional animation track to the next keyframe, filled with
 * a gradient between the colors the track produces at those two times. Configure stores the frame
 * and track, draws the bar once and subscribes to events. HandleEvent redraws the bar when
 * keyframes change on that track or on a movement track whose parent is that track, whether by an
 * add, remove, change or undo stack step, and also when the timeline zoom changes. The bar hides
 * itself when no later keyframe exists.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Utility;
using UnityEngine;
using UnityEngine.UI.Extensions;

public class AnimationMasterKeyframeViewColor : MonoBehaviour, JalveVio.Core.Events.IEventResponder
{
    public UnityEngine.UI.Extensions.Gradient gradient;
    public TimeStampView timeStampView;
    public RectTransform kfIcon;

    int frame;
    DimensionalAnimationTrack track;

    bool delaying;

    /// <summary>
    /// Must run before any redraw, because UpdateGradientView reads track and frame. Registration
    /// comes after the first draw.
    /// </summary>
    public void Configure(int frame, DimensionalAnimationTrack track)
    {
        this.frame = frame;
        this.track = track;

        UpdateGradientView();

        EventsManager.Instance.RegisterResponder(this, true);
    }

    protected void OnDestroy()
    {
        // Skips unregistering when no events manager instance is reachable.
        if(EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        UIEvent_AnimationKeyframesAddedToTrack addedEvent = baseEvent as UIEvent_AnimationKeyframesAddedToTrack;
        if (addedEvent != null)
        {
            UpdateIfShould(addedEvent.animationTrack);
            return;
        }

        UIEvent_AnimationKeyframesRemovedFromTrack removedEvent = baseEvent as UIEvent_AnimationKeyframesRemovedFromTrack;
        if (removedEvent != null)
        {
            UpdateIfShould(removedEvent.animationTrack);
            return;
        }

        UIEvent_AnimationKeyframesChanged changedEvent = baseEvent as UIEvent_AnimationKeyframesChanged;
        if (changedEvent != null)
        {
            UpdateIfShould(changedEvent.animationTrack);
            return;
        }

        // Zoom changes the pixel distance between frames, so the width is recomputed even though
        // no keyframe changed.
        UIEvent_AnimationTimeFrameZoomChanged zoomEvent = baseEvent as UIEvent_AnimationTimeFrameZoomChanged;

        if (zoomEvent != null)
        {
            UpdateGradientView();
            return;
        }

        UIEvent_UndoStackChanged undoEvent = baseEvent as UIEvent_UndoStackChanged;
        if (undoEvent != null)
        {
            // Only stack changes other than Added are handled. The edited, added and removed
            // keyframe command states each contribute their tracks, and the same track may be
            // checked more than once.
            if(undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
            {
                List<KeyframeEditedCommandState> editCommandStates = StudioUndo.GetCommandStates<KeyframeEditedCommandState>(undoEvent.commandState);
                foreach (var state in editCommandStates)
                {
                    foreach (var keyframe in state.GetKeyframes())
                    {
                        UpdateIfShould(keyframe.animationTrack);
                    }
                }

                List<KeyframesAddedCommandState> addedCommandStates = StudioUndo.GetCommandStates<KeyframesAddedCommandState>(undoEvent.commandState);

                foreach(var state in addedCommandStates)
                {
                    foreach (var track in state.tracksToKeyframes.Keys)
                    {
                        UpdateIfShould(track);
                    }
                }

                List<KeyframesRemovedCommandState> removedCommandStates = StudioUndo.GetCommandStates<KeyframesRemovedCommandState>(undoEvent.commandState);

                foreach (var state in removedCommandStates)
                {
                    foreach (var track in state.tracksToKeyframes.Keys)
                    {
                        UpdateIfShould(track);
                    }
                }
            }
            


        }

    }

    void UpdateIfShould(BotAnimationTrack trackToCheck)
    {
        // Matches the configured track itself, or any movement track whose parentDimensionalTrack
        // is that track, so edits on a child movement track also recolor the bar.
        if (trackToCheck == track ||
            ((trackToCheck is MovementAnimationTrack) && (trackToCheck as MovementAnimationTrack).parentDimensionalTrack != null 
            && (trackToCheck as MovementAnimationTrack).parentDimensionalTrack == track))
        {
            UpdateGradientView();
        }
    }

    /// <summary>
    /// Update the gradient (or active state) of the gradient view
    /// </summary>
    private void UpdateGradientView()
    {
        //look for the next keyframe after this one
        BotKeyframe nextKeyframe = track.internalTracks[0].GetKeyframeAfterFrame(frame);

        // The next keyframe is looked up on internalTracks[0] only. With keyframes at frames 30
        // and 60, the track is sampled at the millisecond times of both frames, using the clip
        // FPS, and the two driver targets become the end colors.
        if (nextKeyframe != null)
        {
            gradient.gameObject.SetActive(true);

            long currentMS = AnimationTimeUtils.FrameToMS(frame, track.parentClip.FPS);
            long nextMS = AnimationTimeUtils.FrameToMS(nextKeyframe.Frame, track.parentClip.FPS);

            Color currentColor = ColorDriverTargetUtil.DimensionalTargetToColor(track.GetDriverTarget(currentMS) as DimensionalMovementDriverTarget);
            Color nextColor = ColorDriverTargetUtil.DimensionalTargetToColor(track.GetDriverTarget(nextMS) as DimensionalMovementDriverTarget);

            gradient.Vertex1 = currentColor;
            gradient.Vertex2 = nextColor;

            //get the width...
            float pos0 = timeStampView.GetRectTransformPositionFromFrame(frame);
            float pos1 = timeStampView.GetRectTransformPositionFromFrame(nextKeyframe.Frame);

            // Width is the pixel gap between the two frames on the timestamp view: if frame 30
            // sits at 120 and frame 60 at 420, the width is 300.
            float width = pos1 - pos0;

            // A zero width queues another redraw for the next frame. The zero width is still
            // applied now.
            if (width == 0 && !delaying)
            {
                DelayedCallManager.Instance.NextFrameCall(() =>
                {
                    UpdateGradientView();
                });
            }

            (transform as RectTransform).sizeDelta = new Vector2(width, (transform as RectTransform).sizeDelta.y);
            return;
        }

        gradient.gameObject.SetActive(false);
    }
}
