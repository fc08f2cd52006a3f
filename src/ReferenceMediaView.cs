/*
 * Scene part view for a reference media item. It spawns the media model under the model parent,
 * gives it a box collider, and hands the video display to the ReferenceMediaViewPrefab on that
 * model. In animate mode the colliders are turned off and the view targets a video track from the
 * selected clip. In configure, hardware and media modes the video is cleared and the colliders are
 * turned back on. HandleEvent passes playback, pause, keyframe and display-type events to the
 * prefab, and keyframe edits on the targeted video's track scrub that video to the selected frame.
 * The prefab calls UpdateColliderSize to match the collider to the canvas or video size.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using UnityEngine;

public class ReferenceMediaView : PartView
{
    private BoxCollider boxCollider;
    private ReferenceMediaViewPrefab mediaView;
    private ReferenceMedia referenceMedia;
    /// <summary>
    /// Set by a user pause request so the next effector pause event does not fade the image out. It
    /// is cleared after that pause event and on every mode change.
    /// </summary>
    private bool animationWasUserPaused = false;

    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);
        GameObject newModel = Object.Instantiate(partSerializationDepot.referenceMediaModelPrefab, modelParent.transform);

        boxCollider = newModel.AddComponent<BoxCollider>();

        // Unit size until UpdateColliderSize sets it from the canvas or video size.
        boxCollider.size = new Vector3(1, 1, 1);

        partColliders = new List<Collider>() { boxCollider };
        mediaView = newModel.GetComponent<ReferenceMediaViewPrefab>();
        // boxCollider must exist before this call, because the prefab's Configure calls back into
        // UpdateColliderSize on this part's view.
        mediaView.Configure(part as ReferenceMedia);
        referenceMedia = part as ReferenceMedia;

        // Outside animate mode no video is targeted here; the prefab is only told it is not
        // animating.
        if(EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            UpdateTargetVideoEffector();
            mediaView.SetInAnimate(true);
        }
        else
        {
            mediaView.SetInAnimate(false);
        }
    }

    public override float GetZoomScale()
    {
        // Zoom follows the single size field, Size.x.
        return part.Size.x;
    }
    public override int GetNumberOfSizeFields()
    {
        return 1;
    }
    protected override bool CanChangeSize()
    {
        return true;
    }
    public override void UpdateViewSize()
    {
        base.UpdateViewSize();
        // Uniform scale comes from Size.x alone; the y and z of Size are not used, in line with
        // the one size field.
        modelParent.transform.localScale = new Vector3(part.Size.x, part.Size.x, part.Size.x);
    }

    public override bool HasUserFacingColor()
    {
        return false;
    }

    public override void SetViewSelected()
    {
        base.SetViewSelected();
        mediaView.SetSelected();
    }

    public override void SetViewUnselected()
    {
        base.SetViewUnselected();
        mediaView.SetUnselected();
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        switch (baseEvent)
        {
            // Leaving animate mode clears the video and turns the colliders on. Entering animate
            // mode picks a video and turns them off.
            case UIEvent_SetModeConfigure:
            case UIEvent_SetModeHardware:
            case UIEvent_SetModeMedia:
                {
                    mediaView.UpdateVideo(null);
                    animationWasUserPaused = false;
                    mediaView.SetInAnimate(false);
                    if (partColliders != null)
                    {
                        foreach (Collider collider in partColliders)
                        {
                            collider.enabled = true;
                        }
                    }
                    break;
                }
            case UIEvent_SetModeAnimate:
                {
                    animationWasUserPaused = false;
                    UpdateTargetVideoEffector();
                    mediaView.SetInAnimate(true);
                    if (partColliders != null)
                    {
                        foreach (Collider collider in partColliders)
                        {
                            collider.enabled = false;
                        }
                    }
                    break;
                }

            // Clip selection or track changes can change which video track applies, so the target
            // is looked up again.
            case UIEvent_BotAnimationClipSelected anim:
            case UIEvent_AnimationTrackCreated anim2:
            case UIEvent_AnimationTracksRemoved anim3:
                {
                    UpdateTargetVideoEffector();
                    break;
                }

            case UIEvent_AnimationPauseRequested anim:
                {
                    animationWasUserPaused = true;
                    break;
                }
            case UIEvent_VideoEffectorPauseDisplay pause:
                {
                    // A pause the user did not request fades out the image, but only if it is the
                    // targeted video. Play-ended handling runs in either case, and the flag resets
                    // for the next pause.
                    if (!animationWasUserPaused)
                    {
                        if (pause.videoEffector == mediaView.targetVideoEffector)
                        {
                            mediaView.PauseView();
                        }
                    }
                    mediaView.HandlePlayEnded();
                    animationWasUserPaused = false;
                    break;
                }
            case UIEvent_VideoEffectorResumeDisplay resume:
                {
                    if (resume.videoEffector == mediaView.targetVideoEffector)
                    {
                        mediaView.ResumeView();
                    }
                    break;
                }
            case UIEvent_AnimationKeyframesAddedToTrack added:
                {
                    // Keyframe edits re-scrub the video when they touch the targeted video's
                    // track.
                    CheckIfUpdateTimeOnVideo(added.animationTrack);
                    break;
                }
            case UIEvent_AnimationKeyframesChanged changed:
                {
                    CheckIfUpdateTimeOnVideo(changed.animationTrack);
                    break;
                }
            case UIEvent_AnimationKeyframesRemovedFromTrack removed:
                {
                    CheckIfUpdateTimeOnVideo(removed.animationTrack);
                    break;
                }
            case UIEvent_ReferenceMediaDisplayTypeChanged displayType:
                {
                    // Only this part's display-type change updates its prefab.
                    if (displayType.referenceMedia == referenceMedia)
                    {
                        mediaView.UpdateViewType();
                    }
                    break;
                }
            case UIEvent_AnimationBeganPlaying play:
                {
                    mediaView.HandlePlayBegan();
                    break;
                }
        }
    }

    public void UpdateColliderSize(Vector2 videoSize)
    {
        // x and y come from the canvas size or the video size, and depth is fixed at 10. For
        // example, 1080 by 720 gives a 1080x720x10 box.
        boxCollider.size = new Vector3(videoSize.x, videoSize.y, 10f);
    }

    private void UpdateTargetVideoEffector()
    {
        // The first valid media track with a video effector is used, but only if the part has no
        // target effector or that track's effector is the target. If nothing matches, the video is
        // cleared.
        foreach (var track in AnimationManager.Instance.selectedAnimationClip.GetValidTracks())
        {
            if(track is MediaAnimationTrack && track.animatable != null && 
                (track.animatable as BotMediaEffector).mediaPath.GetMediaType() == MediaPath.MediaType.Video)
            {
                if (referenceMedia.targetMediaEffector == null)
                {
                    mediaView.UpdateVideo(track.animatable as BotVideoEffector);
                    return;
                }
                else if (referenceMedia.targetMediaEffector == track.animatable)
                {
                    mediaView.UpdateVideo(track.animatable as BotVideoEffector);
                    return;
                }
            }
        }

        mediaView.UpdateVideo(null);
    }

    private void CheckIfUpdateTimeOnVideo(BotAnimationTrack track)
    {
        // Edits on any track other than the targeted video's are ignored.
        if(track.animatable != mediaView.targetVideoEffector)
        {
            return;
        }

        BotVideoAnimatableDriver driver = track.animatable.GetAnimatableDriver() as BotVideoAnimatableDriver;
        // The video driver is scrubbed to the track's driver target at the selected frame,
        // converted to milliseconds using the clip's FPS.
        driver.ExpressScrub(track.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame,
            AnimationManager.Instance.selectedAnimationClip.FPS)));

    }
}
