/*
 * Moves the selected clip's playhead and drives the motors to match, covering scrubbing, seeks,
 * playback, recording and snapshot posing. HandleEvent turns set-playtime requests into jogs built
 * by JogToPlayTime. A private ScrubState decides whether the playhead follows a drag, is locked
 * while motors travel, waits for cache or video seeks, or plays. StartPlay first jogs to the start
 * frame, EndPrePlayJog then calls ExcecutePlay, and ExcecutePlay hands a MovementSequence to
 * MovementManager, whose progress and end callbacks move selectedFrame and feed the recorder. Init
 * must run before events arrive, because it registers this responder with EventsManager.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using static MediaManager;

/// <summary>
/// Class that handles scrubbing playback, recording, and playing animations
/// </summary>
public class AnimationPlayer : IEventResponder
{
    /// <summary>
    /// Playhead position in frames of the selected clip, turned into ms with FrameToMS and the clip
    /// FPS. Scrub events, playback progress and the recovery after an interrupted jog all write it.
    /// </summary>
    public int selectedFrame { get; private set; }

    #region TIMELINE BOUNDS

    /// <summary>
    /// Reads and writes the selected clip directly. The setter caps the value at durationInFrames -
    /// 1 so the start stays on an existing frame, and it has no lower bound. Example: with a
    /// 300-frame clip, setting 400 stores 299.
    /// </summary>
    public int WorkAreaStart
    {
        get
        {
            return AnimationManager.Instance.selectedAnimationClip.workAreaStart;
        }
        set
        {
            if (value > AnimationManager.Instance.selectedAnimationClip.durationInFrames - 1)
            {
                value = AnimationManager.Instance.selectedAnimationClip.durationInFrames - 1;
            }
            AnimationManager.Instance.selectedAnimationClip.workAreaStart = value;
        }
    }

    /// <summary>
    /// Capped at durationInFrames rather than one less, because StartPlay treats this frame as
    /// exclusive (selectedFrame &lt; WorkAreaEnd). It is not checked against WorkAreaStart.
    /// </summary>
    public int WorkAreaEnd
    {
        get
        {
            return AnimationManager.Instance.selectedAnimationClip.workAreaEnd;
        }
        set
        {
            if(value > AnimationManager.Instance.selectedAnimationClip.durationInFrames)
            {
                value = AnimationManager.Instance.selectedAnimationClip.durationInFrames ;
            }
            AnimationManager.Instance.selectedAnimationClip.workAreaEnd = value;
        }
    }

    public int RecordAreaStart
    {
        get
        {
            // The getter reports the stored value raised to WorkAreaStart but leaves the stored
            // value unchanged, so a later work-area change can expose it again.
            if(AnimationManager.Instance.selectedAnimationClip.recordAreaStart < WorkAreaStart)
            {
                return WorkAreaStart;
            }
            return AnimationManager.Instance.selectedAnimationClip.recordAreaStart;
        }
        set
        {
            // Setting a value below the work area is clamped up to WorkAreaStart before it is
            // stored.
            if(value < WorkAreaStart)
            {
                value = WorkAreaStart;
            }

            AnimationManager.Instance.selectedAnimationClip.recordAreaStart = value;
            // Keeps the record area at least one frame long. Example: start set to 50 with end at
            // 50 pushes end to 51, and that setter may in turn clamp to WorkAreaEnd and move start
            // back to fit.
            if (RecordAreaEnd <= RecordAreaStart)
            {
                RecordAreaEnd = RecordAreaStart + 1;
            }
        }
    }

    public int RecordAreaEnd
    {
        get
        {
            // Mirror of RecordAreaStart: reads are capped at WorkAreaEnd without changing the
            // stored value.
            if (AnimationManager.Instance.selectedAnimationClip.recordAreaEnd > WorkAreaEnd)
            {
                return WorkAreaEnd;
            }
            return AnimationManager.Instance.selectedAnimationClip.recordAreaEnd;
        }
        set
        {
            if (value > WorkAreaEnd)
            {
                value = WorkAreaEnd;
            }
            AnimationManager.Instance.selectedAnimationClip.recordAreaEnd = value;
            // Mirror rule: if the new end is at or before the start, the start is pulled back to
            // end - 1 so one frame remains.
            if (RecordAreaStart >= RecordAreaEnd)
            {
                RecordAreaStart = RecordAreaEnd - 1;
            }
        }
    }

        #endregion

    #region PLAYING STATE AND HANDLING

    /// <summary>
    /// None is idle. PrePlayJog means motors are travelling to the start frame before playback.
    /// WaitingForCache defers playback, and Update polls it until the cache is ready and no video
    /// is seeking. LockedScrub means a seek jog is in progress. FreeScrub means a drag moves the
    /// motors instantly.
    /// </summary>
    private enum ScrubState
    {
        None,
        PrePlayJog,
        WaitingForCache,
        Playing,
        LockedScrub,
        FreeScrub
    }

    /// <summary>
    /// Current scrub state, read by Playing and PrePlayJogging and checked by every transition
    /// below.
    /// </summary>
    private ScrubState scrubState;
    /// <summary>
    /// Frame at which the running playback began. HandlePlayProgressed adds movement time to it to
    /// get the absolute playtime.
    /// </summary>
    private int playStartedFrame;
    /// <summary>
    /// True between a scrub drag event and UIEvent_ScrubDragEnded. EndLockedScrubJog reads it to
    /// choose FreeScrub or None.
    /// </summary>
    private bool scrubMouseIsDown;
    /// <summary>
    /// Frame where a scrub drag started. It is kept across drag events so every jog in that drag
    /// interpolates from the same origin, and it is cleared when the lock jog finishes or a drag
    /// ends without a lock.
    /// </summary>
    private int? lockedScrubOriginFrame;
    //Can be set by the animation driver if it has moved the animation progress to a point elsewhere.
    public bool shouldJogToCurrent;
    /// <summary>
    /// Latest absolute playtime reported during playback. GetCurrentPlaytime prefers it over the
    /// frame-rounded value, and it is reset to null when playback ends.
    /// </summary>
    private long? lastExpressedPlaytime;
    /// <summary>
    /// Start, end and duration of the last non-instant jog, together with its progress fraction.
    /// HandleFrameSetJogIncomplete uses them to place the playhead where the motors actually were
    /// when the jog was stopped.
    /// </summary>
    private long frameSetJogStartPlaytime;
    private long frameSetJogEndPlaytime;
    private long frameSetJogDuration;
    private float frameSetJogNormalizedCompletion;

    
    /// <summary>
    /// Set around the Stop and jog calls in StartPlay and the keyframed-seek branch, so that
    /// recovering from the interrupted jog does not start another jog to the current playtime.
    /// </summary>
    private bool supressInterruptedJogToCurrent;
    /// <summary>
    /// True only around the MovementManager.Stop calls in StartPlay and StopPlay. When it is false,
    /// HandleFrameSetJogIncomplete leaves the playhead alone.
    /// </summary>
    private bool calcuateTimeFromInterrupt;
    /// <summary>
    /// One-frame ms window around the spot where a trigger was first hit during a scrub. Triggers
    /// inside it are not re-fired, and leaving the window resets the suppression.
    /// </summary>
    private long? minTimeRangeToSupress;
    private long? maxTimeRangeToSupress;

    /// <summary>
    /// records the animation when play starts
    /// </summary>
    private bool recordOnPlayExcecute;
    /// <summary>
    /// True while a snapshot-scheme recording waits for the user to confirm or cancel the pose from
    /// the hint.
    /// </summary>
    private bool snapshotRecordInProgress;
    
    /// <summary>
    /// Animation recorded by this AnimationPlayer when playing with recordOnPlayExcecute == TRUE
    /// </summary>
    private AnimationRecorder animationRecorder;

    /// <summary>
    /// Also the clip whose tracks get HandlePlayStopped in HandlePlayEnded and whose loop flag
    /// decides whether playback restarts.
    /// </summary>
    private BotAnimationClip playExcecutedClip; //the animation clip that was being played when the play began. Used to avoid applying "NextClip" when play completes if the user has switched during playback.

    /// <summary>
    /// Curves that play after the record area, captured only when the scheme's
    /// PrePostRecordingBehavior is PlayAnimation. HandlePlayProgressed merges them in once and then
    /// nulls them.
    /// </summary>
    private List<IMovementCurve> postRecordAreaCurves;

    /// <summary>
    /// Resets the playhead and state and subscribes to regular events. Clear performs the same
    /// reset without registering again, and neither resets the trigger-suppression fields.
    /// </summary>
    public void Init()
    {
        selectedFrame = 0;
        scrubState = ScrubState.None;
        scrubMouseIsDown = false;
        seekingVideoPlayers = new HashSet<VideoPlaybackMonobehaviour>();
        EventsManager.Instance.RegisterResponder(this, regularEvents: true);
    }

    public void Clear()
    {
        selectedFrame = 0;
        scrubState = ScrubState.None;
        scrubMouseIsDown = false;
        seekingVideoPlayers = new HashSet<VideoPlaybackMonobehaviour>();
    }

    /// <summary>
    /// Builds the driver targets for a playtime, optionally swaps in live input, filters triggers
    /// while scrubbing, and sends one jog. For non-instant jogs it also records the bounds used to
    /// recover the playhead if the jog is interrupted.
    /// </summary>
    private void JogToPlayTime(long targetPlayTime, bool instant, bool curved, bool includeLiveInput, int previousFrame, Action<bool> onComplete, Action<long> onUpdate, long? setTimeMs)
    {
        // Clamps the target to the clip duration so targets are never requested past the end.
        if(targetPlayTime > AnimationManager.Instance.selectedAnimationClip.DurationInMS)
        {
            targetPlayTime = AnimationManager.Instance.selectedAnimationClip.DurationInMS;
        }

        List<IAnimatableDriverTarget> targets = GetClip().GetTargetsForPlaytime(targetPlayTime);

        //get live target for any animatable that doesn't override the incremental value and that does show input on first frame
        if(includeLiveInput && ControlSchemeManager.Instance.activeControlScheme != null)
        {
            // Only StartPlay passes includeLiveInput, using recordOnPlayExcecute, so this relies
            // on the recorder created by StartRecord.
            List<IAnimatable> animatablesThatShowInput = animationRecorder.GetAllAnimatablesThatShowInputBeforePlaying();

            if (animatablesThatShowInput.Count > 0)
            {
                List<IAnimatableDriverTarget> liveTargets = animationRecorder.GetAllLiveDriverTargetsWithIncrementalAtOverrideTarget(targets, false);
                List<IAnimatableDriverTarget> targetsToRemove = new List<IAnimatableDriverTarget>();
                List<IAnimatableDriverTarget> liveTargetsToAdd = new List<IAnimatableDriverTarget>();

                // For each animatable that shows input before playing, the first clip target for
                // that animatable is dropped and its live target is used instead.
                foreach (var liveTarget in liveTargets)
                {
                    if (animatablesThatShowInput.Contains(liveTarget.GetAnimatableDriver().GetAnimatable()))
                    {
                        foreach (var targetToRemove in targets)
                        {
                            if (targetToRemove.GetAnimatableDriver().GetAnimatable() == liveTarget.GetAnimatableDriver().GetAnimatable())
                            {
                                targetsToRemove.Add(targetToRemove);
                                break;
                            }
                        }
                        liveTargetsToAdd.Add(liveTarget);
                    }
                }

                // Removal happens after the loops, so the targets list is not modified while it is
                // being iterated.
                foreach (var targetToRemove in targetsToRemove)
                {
                    targets.Remove(targetToRemove);
                }

                targets.AddRange(liveTargetsToAdd);
            }
        }

        List<IAnimatableDriverTarget> adjustedTargets = new List<IAnimatableDriverTarget>();

        // While scrubbing, each trigger animatable is jogged once and then suppressed, so dragging
        // back and forth over the same frame does not fire it again. Other targets on a suppressed
        // animatable are skipped too.
        if (scrubState == ScrubState.FreeScrub || scrubState == ScrubState.LockedScrub)
        {
            // Moving the target outside the stored window clears the window and the suppression
            // list, so triggers elsewhere fire again.
            if (minTimeRangeToSupress.HasValue && maxTimeRangeToSupress.HasValue && 
                (targetPlayTime < minTimeRangeToSupress || targetPlayTime > maxTimeRangeToSupress))
                {
                    minTimeRangeToSupress = null; 
                    maxTimeRangeToSupress = null;
                    animatablesToSupressInJog = new List<IAnimatable>();
                }

            foreach (var target in targets)
            {
                if (!animatablesToSupressInJog.Contains(target.GetAnimatableDriver().GetAnimatable()))
                {
                    adjustedTargets.Add(target);
                    if (target is TriggerDriverTarget)
                    {
                        animatablesToSupressInJog.Add(target.GetAnimatableDriver().GetAnimatable());
                        if(!minTimeRangeToSupress.HasValue && !maxTimeRangeToSupress.HasValue)
                        {
                            // The window runs from the start of the frame containing
                            // targetPlayTime to one frame later, so small drags within that frame
                            // stay suppressed.
                            long snappedTimeMs = AnimationTimeUtils.FrameToMS(AnimationTimeUtils.MSFlooredToFrame(targetPlayTime, GetFPS()), GetFPS());
                            minTimeRangeToSupress = snappedTimeMs;
                            maxTimeRangeToSupress = minTimeRangeToSupress + AnimationTimeUtils.FrameToMS(1, GetFPS());
                        }
                    }
                }

            }
        }
        else
        {
            adjustedTargets = targets;
        }

        // Collects each animatable once so that PartDepot's jog-to-home parameters are built for
        // exactly the animatables being targeted, before the chosen targets are appended.
        List<IAnimatable> animatablesInTargets = new List<IAnimatable>();

        foreach (var target in adjustedTargets)
        {
            if (!animatablesInTargets.Contains(target.GetAnimatableDriver().GetAnimatable()))
            {
                animatablesInTargets.Add(target.GetAnimatableDriver().GetAnimatable());
            }
        }

        Jogger.JogParams jogParams = PartDepot.Instance.GetJogToHomeParams(animatablesInTargets);
        jogParams.targets.AddRange(adjustedTargets);


        // IK chain views are refreshed on every jog update and on completion. The handlers are
        // appended with +=, which also works when the caller passed null.
        var allIKChains = PartDepot.Instance.GetParts<IKChain>();
        onUpdate += (long l) =>
        {
            foreach (var iKChain in allIKChains)
            {
                (iKChain.partView as IKChainView).UpdatePositionToTarget();
            }
        };

        onComplete += (bool complete) =>
        {
            foreach (var iKChain in allIKChains)
            {
                (iKChain.partView as IKChainView).UpdatePositionToTarget();
            }
        };

        jogParams.instant = instant;
        jogParams.curved = curved;
        jogParams.onComplete = onComplete;
        jogParams.onUpdate = onUpdate;
        // A fixed duration from an API seek is applied to every target through
        // targetDurationOverrides.
        if(setTimeMs.HasValue)
        {
            foreach (var target in jogParams.targets)
            {
                jogParams.targetDurationOverrides.Add(target, setTimeMs.Value);
            }
        }


        // With nothing to jog, movement is stopped and completion is reported as true immediately,
        // so a caller such as EndPrePlayJog runs before this method returns.
        if (jogParams.targets.Count == 0)
        {
            MovementManager.Instance.Stop();
            if (jogParams.onComplete != null)
            {
                jogParams.onComplete.Invoke(true);
            }
        }
        else
        {
            Jogger.SendJog(jogParams);
        }

        // The duration is read from the sequence SendJog just started, or 0 if there is none. The
        // start time comes from previousFrame, so a drag interpolates from its origin frame.
        if (!instant)
        {
            frameSetJogDuration = MovementManager.Instance.inProgressSequence == null ? 0 : MovementManager.Instance.inProgressSequence.GetDurration();
            frameSetJogEndPlaytime = targetPlayTime;
            frameSetJogStartPlaytime = AnimationTimeUtils.FrameToMS(previousFrame, GetFPS());
            frameSetJogNormalizedCompletion = 0;
        }
    }

    /// <summary>
    /// Jogs motors to current playtime
    /// </summary>
    public void JogToCurrentPlaytime(bool instant, bool curved, Action<bool> onComplete = null)
    {
        long currentPlayTime = AnimationTimeUtils.FrameToMS(selectedFrame, GetFPS());

        // If motors are already moving, the instant and curved arguments are ignored and a curved,
        // non-instant jog is forced.
        if (MovementManager.Instance.inProgressSequence != null)
        {
            JogToPlayTime(currentPlayTime, false, true, false, selectedFrame, onComplete, null, default);
        }
        else
        {
            JogToPlayTime(currentPlayTime, instant, curved, false, selectedFrame, onComplete, null, default);
        }
    }


    /// <summary>
    /// Dispatches UI and system events. Set-playtime requests drive the scrub state machine, and
    /// the other events reset suppression, video-seek tracking or snapshot state.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_AttemptSetPlaytime ui_time)
        {


            // A seek first stops playback, or cancels a pre-play jog without recovering the
            // playhead.
            if (scrubState == ScrubState.Playing)
            {
                RequestPause();
            }
            else if(scrubState == ScrubState.PrePlayJog)
            {
                MovementManager.Instance.Stop();
                scrubState = ScrubState.None;
            }

            // A frame-only request for the frame already selected ends here, after any pause
            // above.
            if(!ui_time.usePlaytime && ui_time.frame == selectedFrame)
            {
                return;
            }

            bool interrupted = false;

            // Any controller that is connected, handshaking, timed out in handshake or resetting
            // counts as attached hardware, so the seek travels instead of jumping.
            foreach (CalveVan.SerialController controller in SerialCommsManager.Instance.GetAllControllers())
            {
                SerialControllerStatus status = SerialCommsManager.Instance.GetMetaDataForController(controller).Status;
                if (status == SerialControllerStatus.Connected ||
                    status == SerialControllerStatus.WaitingForHandshake ||
                    status == SerialControllerStatus.HandshakeTimedOut ||
                    status == SerialControllerStatus.Resetting)
                {
                    interrupted = true;
                    break;
                }
            }

            bool jogInstantly = !interrupted;
            bool wiggleAdjustedTime = false;
            long seekOffestadjust = 0;
            // For API seeks, a small distance either way within the wiggle tolerance is set
            // instantly. Otherwise the target is pushed ahead by the jog duration, so the motors
            // arrive as the clip time catches up. Example: playtime 5000 with a 500 ms jog targets
            // 5500.
            if (!jogInstantly && ui_time.isAPICalled && ui_time.setSeekJogDuration.HasValue && ui_time.setSeekJogWiggle.HasValue)
            {
                if (Math.Abs(ui_time.playtime - GetCurrentPlaytime()) <= ui_time.setSeekJogWiggle.Value)
                {
                    jogInstantly = true;
                    wiggleAdjustedTime = true;
                }
                else
                {
                    seekOffestadjust = ui_time.setSeekJogDuration.Value;
                }
            }

            int previousFrame = selectedFrame;

            // During a drag every event jogs from the origin frame stored on the first drag event,
            // not from the previous event's frame.
            if (ui_time.isScrubDrag)
            {
                scrubMouseIsDown = true;
                if(lockedScrubOriginFrame.HasValue)
                {
                    previousFrame = lockedScrubOriginFrame.Value;
                }
                else
                {
                    lockedScrubOriginFrame = previousFrame;
                }
            }
            // The playhead jumps to the target, including the API offset, before the motors
            // arrive. An interrupted jog later corrects it through HandleFrameSetJogIncomplete.
            int newFrame = AnimationTimeUtils.MSToFrame(ui_time.playtime + seekOffestadjust, GetFPS());
            selectedFrame = newFrame;
            EventsManager.Instance.SendEvent(new UIEvent_AnimationFrameSelectionChanged());

            // API seeks can chain a recording or playback after a completed jog. Recording takes
            // priority when both are requested.
            if (ui_time.isAPICalled)
            {
                Action<bool> onComplete = null;

                if (ui_time.recordOnComplete)
                {
                    onComplete = (bool jogCompleted) =>
                    {
                        if (jogCompleted)
                        {
                            StartRecord();
                        }
                    };
                }
                else if (ui_time.playOnComplete)
                {
                    onComplete = (bool jogCompleted) =>
                    {
                        if (jogCompleted)
                        {
                            StartPlay();
                        }
                    };
                }

                int? seekingJogDurationInMs = null;
                // A wiggle-adjusted seek is instant, so it carries no duration override.
                if (ui_time.setSeekJogDuration.HasValue && !wiggleAdjustedTime)
                {
                    seekingJogDurationInMs = ui_time.setSeekJogDuration.Value;
                }

                JogToPlayTime(ui_time.playtime + seekOffestadjust, jogInstantly, true, false, previousFrame, 
                    onComplete, null, seekingJogDurationInMs);

                long inProgressDuration = 0;

                if (!jogInstantly)
                {
                    inProgressDuration = MovementManager.Instance.inProgressSequence == null ? 0 : MovementManager.Instance.inProgressSequence.GetDurration();
                }

                // Any travelling jog locks the scrub, but the UI lock event is sent only above 100
                // ms. Example: a 300 ms jog sends the event, and a 60 ms jog only sets
                // LockedScrub.
                if (inProgressDuration > 0)
                {
                    if (inProgressDuration > 100)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_ScrubLock(inProgressDuration, previousFrame, selectedFrame));
                    }
                    scrubState = ScrubState.LockedScrub;
                }
                else
                {
                    // An instant API seek that asks for play or record moves straight to Playing,
                    // or to WaitingForCache when the cache or a video seek is not ready.
                    if (ui_time.recordOnComplete || ui_time.playOnComplete)
                    {
                        if ((GetClip().ShouldCache() && !GetClip().CacheIsReady()) || seekingVideoPlayers.Count > 0)
                        {
                            scrubState = ScrubState.WaitingForCache;
                        }
                        else
                        {
                            scrubState = ScrubState.Playing;
                        }
                    }
                    else
                    {
                        scrubState = ScrubState.None;
                    }
                }
            }
            else if(scrubState == ScrubState.FreeScrub)
            {
                JogToPlayTime(ui_time.playtime, true, false, false, previousFrame, null, null, default);
            }
            else if (!jogInstantly && GetClip().GetAllKeyframes().Count > 0)
            {
                supressInterruptedJogToCurrent = true;

                MovementManager.Instance.Stop();
                JogToPlayTime(ui_time.playtime, jogInstantly, true, false, previousFrame, EndLockedScrubJog, UpdateFrameSetJog, default);

                supressInterruptedJogToCurrent = false;

                long inProgressDuration = MovementManager.Instance.inProgressSequence == null ? 0 : MovementManager.Instance.inProgressSequence.GetDurration();

                if (inProgressDuration > 0)
                {
                    if (inProgressDuration >= 100)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_ScrubLock(inProgressDuration, previousFrame, selectedFrame));
                    }
                    scrubState = ScrubState.LockedScrub;
                }
                else
                {
                    scrubState = ScrubState.FreeScrub;
                }
            }
            else
            {
                // With no hardware or no keyframes the jog is instant. A drag keeps FreeScrub, and
                // a click returns to None.
                JogToPlayTime(ui_time.playtime, true, false, false, previousFrame, null, null, default);
                if (ui_time.isScrubDrag)
                {
                    scrubState = ScrubState.FreeScrub;
                }
                else
                {
                    scrubState = ScrubState.None;
                }
            }

            // Plays a preview of each media track at the target time, including any API offset.
            if(ui_time.playAudioPreview)
            {
                foreach (var track in GetClip().animationTracks)
                {
                    if (track is MediaAnimationTrack mediaTrack)
                    {
                        IAnimatableDriverTarget target = mediaTrack.GetDriverTarget(ui_time.playtime + seekOffestadjust);
                        if(target != null)
                        {
                            MediaManager.Instance.PlayScrubPreview(target );
                        }
                    }
                }
            }


        }
        else if (baseEvent is UIEvent_ScrubDragEnded)
        {
            // Ending a drag returns FreeScrub to None. During a lock the origin frame is kept for
            // EndLockedScrubJog to clear, and trigger suppression always resets.
            scrubMouseIsDown = false;
            if (scrubState == ScrubState.FreeScrub)
            {
                scrubState = ScrubState.None;
            }
            if(scrubState != ScrubState.LockedScrub)
            {
                lockedScrubOriginFrame = null;
            }
            animatablesToSupressInJog = new List<IAnimatable>();
            minTimeRangeToSupress = null;
            maxTimeRangeToSupress = null;
        }
        else if (baseEvent is UIEvent_AnimationKeyframesChanged)
        {
            // Editing keyframes pauses playback so the running sequence does not keep playing
            // stale curves.
            RequestPause();
        }
        else if (baseEvent is UIEvent_BotAnimationClipSelected)
        {
            ///not handled in AnimationManager to make sure selection process all finishes first
            RequestPause();
        }
        else if (baseEvent is UIEvent_FileOpened || baseEvent is UIEvent_NewProjectLoaded)
        {
            // A newly opened or created project starts with no trigger suppression and no pending
            // video seeks.
            animatablesToSupressInJog = new List<IAnimatable>();
            minTimeRangeToSupress = null;
            maxTimeRangeToSupress = null;
            seekingVideoPlayers = new HashSet<VideoPlaybackMonobehaviour>();
        }
        else if(baseEvent is UIEvent_SetModeConfigure)
        {
            // Leaving for configure mode cancels an open snapshot: the recorder is dropped, no
            // keyframes are added, and editing and the hint are closed.
            if (snapshotRecordInProgress)
            {
                
                snapshotRecordInProgress = false;
                animationRecorder = null;
                EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingEnded());
                EventsManager.Instance.SendEvent(new UIEvent_EndHint());
            }
        }
        else if (baseEvent is UIEvent_SetModeAnimate)
        {
            seekingVideoPlayers = new HashSet<VideoPlaybackMonobehaviour>();
        }
        else if(baseEvent is UIEvent_VideoPlayerSeekBegan seekBeganEvent)
        {
            // Each video player is added once. While the set is non-empty, playback waits in
            // WaitingForCache.
            if(seekingVideoPlayers.Contains(seekBeganEvent.playback))
            {
                return;
            }
            seekingVideoPlayers.Add(seekBeganEvent.playback);
        }
        else if(baseEvent is UIEvent_VideoPlayerSeekEnded seekEndedEvent)
        {
            if (seekingVideoPlayers.Contains(seekEndedEvent.playback))
            {
                seekingVideoPlayers.Remove(seekEndedEvent.playback);
            }
        }
    }

    private HashSet<VideoPlaybackMonobehaviour> seekingVideoPlayers = new HashSet<VideoPlaybackMonobehaviour>();
    private List<IAnimatable> animatablesToSupressInJog = new List<IAnimatable>();

    /// <summary>
    /// Every clip, FPS and area lookup goes through the currently selected clip, so the values
    /// change when the selection changes.
    /// </summary>
    private BotAnimationClip GetClip()
    {
        return AnimationManager.Instance.selectedAnimationClip;
    }

    private int GetFPS()
    {
        return GetClip().FPS;
    }

    /// <summary>
    /// Completion handler for a locked-scrub jog. On finish it unlocks and returns to FreeScrub or
    /// None depending on the mouse. On interruption it tries to place the playhead where the motors
    /// stopped.
    /// </summary>
    private void EndLockedScrubJog(bool didFinish)
    {
        if (didFinish)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ScrubLockEnded());
            if (scrubMouseIsDown)
            {
                scrubState = ScrubState.FreeScrub;
            }
            else
            {
                scrubState = ScrubState.None;
            }
            lockedScrubOriginFrame = null;
        }
        else
        {
            HandleFrameSetJogIncomplete();
        }
    }

    /// <summary>
    /// Completion handler for the pre-play jog. The lock always ends. A finished jog starts
    /// playback, and an interrupted one drops any pending recording and recovers the playhead.
    /// </summary>
    private void EndPrePlayJog(bool didFinish)
    {
        EventsManager.Instance.SendEvent(new UIEvent_ScrubLockEnded());

        if (didFinish)
        {
            ExcecutePlay();
        }
        else
        {
            recordOnPlayExcecute = false;
            animationRecorder = null;
            HandleFrameSetJogIncomplete();
        }
        EventsManager.Instance.SendEvent(new UIEvent_AnimationPrePlayJogEnded());
    }

    /// <summary>
    /// Stores jog progress as a fraction. Example: 250 ms into a 500 ms jog gives 0.5. A zero
    /// duration counts as complete.
    /// </summary>
    private void UpdateFrameSetJog(long movementTime)
    {
        if (frameSetJogDuration == 0)
        {
            frameSetJogNormalizedCompletion = 1;
            return;
        }

        frameSetJogNormalizedCompletion = movementTime / (float)frameSetJogDuration;
    }

    /// <summary>
    /// Interpolates the playhead between the jog's start and end. Example: start 1000 ms, end 3000
    /// ms, completion 0.25 gives 1500 ms, which is then converted to a frame.
    /// </summary>
    private void HandleFrameSetJogIncomplete()
    {
        if (!calcuateTimeFromInterrupt)
        {
            return;
        }

        long recalculatedTimeMs = (long)Math.Round(frameSetJogStartPlaytime + (frameSetJogEndPlaytime - frameSetJogStartPlaytime) * (double)frameSetJogNormalizedCompletion);
        selectedFrame = AnimationTimeUtils.MSToFrame(recalculatedTimeMs, GetFPS());
        EventsManager.Instance.SendEvent(new UIEvent_AnimationFrameSelectionChanged());

        // The motors are re-sent to the recovered frame only in Animate mode and when the caller
        // has not suppressed it.
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate && !supressInterruptedJogToCurrent)
        {
            JogToCurrentPlaytime(false, true);
        }
    }

    /// <summary>
    /// Starts playback of the next animation from the playhead location.
    /// </summary>
    public void StartPlay()
    {
        // A second request during playback or a pre-play jog is ignored, and the record flag is
        // cleared so it does not carry over to a later play.
        if (scrubState == ScrubState.Playing || scrubState == ScrubState.PrePlayJog)
        {
            recordOnPlayExcecute = false;
            return;
        }

        playExcecutedClip = GetClip();
        supressInterruptedJogToCurrent = true;

        // Interrupting a locked-scrub jog with the time flag set makes HandleFrameSetJogIncomplete
        // move the playhead to where the motors stopped, before the start frame is chosen.
        if (scrubState == ScrubState.LockedScrub)
        {
            if (scrubState == ScrubState.LockedScrub)
            {
                calcuateTimeFromInterrupt = true;
                MovementManager.Instance.Stop();
                calcuateTimeFromInterrupt = false;
                EventsManager.Instance.SendEvent(new UIEvent_ScrubLockEnded());
            }
        }

        // WorkAreaEnd is exclusive. Example: with a work area of 0 to 300, a playhead at 300
        // restarts playback from 0.
        bool isPlayheadOutsideWorkArea = true;

        if (selectedFrame >= WorkAreaStart && selectedFrame < WorkAreaEnd)
        {
            isPlayheadOutsideWorkArea = false;
        }

        int previousFrame = selectedFrame;

        if (isPlayheadOutsideWorkArea)
        {
            selectedFrame = WorkAreaStart;
        }

        scrubState = ScrubState.PrePlayJog;

        // Live input is included only when recording, so motors start from the operator's current
        // pose.
        JogToPlayTime(AnimationTimeUtils.FrameToMS(selectedFrame, GetFPS()), false, true, recordOnPlayExcecute, previousFrame, EndPrePlayJog, UpdateFrameSetJog, default);

        long inProgressDuration = MovementManager.Instance.inProgressSequence == null ? 0 : MovementManager.Instance.inProgressSequence.GetDurration();
        EventsManager.Instance.SendEvent(new UIEvent_AnimationFrameSelectionChanged());
        EventsManager.Instance.SendEvent(new UIEvent_AnimationPrePlayJogBegan());

        // The state is checked again because EndPrePlayJog may already have run inside
        // JogToPlayTime when there was nothing to jog.
        if (scrubState == ScrubState.PrePlayJog && inProgressDuration >= 100)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ScrubLock(inProgressDuration, previousFrame, selectedFrame));
        }

        supressInterruptedJogToCurrent = false;
    }

    public void StartRecord()
    {
        recordOnPlayExcecute = true;

        // Recording starts at the playhead when it lies inside the record area, otherwise at
        // RecordAreaStart. Example: with area 100 to 200, playhead 150 records from 150, and
        // playhead 250 records from 100.
        int recordStart = RecordAreaStart;

        ///If the selectedFrame is between the record start and end, then we will record from the selected frame
        if (selectedFrame >= RecordAreaStart && selectedFrame < RecordAreaEnd)
        {
            recordStart = selectedFrame;
        }

        animationRecorder = new AnimationRecorder(recordStart, ControlSchemeManager.Instance.activeControlScheme);
        StartPlay();
    }

    /// <summary>
    /// Called after the pre-play jog finishes, and from Update on every frame while waiting for the
    /// cache or video seeks.
    /// </summary>
    private void ExcecutePlay()
    {
        // If the user switched clips during the pre-play jog, playback is abandoned.
        if (GetClip() != playExcecutedClip)
        {
            scrubState = ScrubState.None;
        }
        else if ((GetClip().ShouldCache() && !GetClip().CacheIsReady()) || seekingVideoPlayers.Count > 0)
        {
            scrubState = ScrubState.WaitingForCache;
        }
        else
        {
            // A snapshot scheme does not play. The recorder is seeded with the current targets,
            // Update runs its practice step each frame, and the hint buttons call
            // FinalizeSnapshot.
            if (recordOnPlayExcecute && ControlSchemeManager.Instance.activeControlScheme != null && 
                ControlSchemeManager.Instance.activeControlScheme.controlSchemeType == ControlScheme.ControlSchemeType.Snapshot)
            {
                List<IAnimatableDriverTarget> targetsForPlaytime = GetClip().GetTargetsForPlaytime(AnimationTimeUtils.FrameToMS(selectedFrame, GetFPS()));
                animationRecorder.InitializeRecordingNow(targetsForPlaytime);

                scrubState = ScrubState.None;
                recordOnPlayExcecute = false;
                snapshotRecordInProgress = true;

                EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingBegan());

                HintData newShowHintData = new HintData("Create Snapshot",
                    "Use your live input to create a pose. When you are done new keyframes will be added.",
                    "Cancel", () => { FinalizeSnapshot(false); }, "Complete", () => { FinalizeSnapshot(true); });
                EventsManager.Instance.SendEvent(new UIEvent_ShowHint(newShowHintData));

                return;
            }

            scrubState = ScrubState.Playing;
            // Anchor frame that HandlePlayProgressed uses to turn relative movement time into
            // absolute playtime.
            playStartedFrame = selectedFrame;
            List<IMovementCurve> curves = new List<IMovementCurve>();

            // While recording, only the curves not being recorded are played, so live input drives
            // the recorded animatables.
            if (recordOnPlayExcecute)
            {
                recordOnPlayExcecute = false;
                curves = animationRecorder.GetAllNonRecordingCurves();
                if(ControlSchemeManager.Instance.activeControlScheme.SchemePrePostRecordingBehavior == ControlScheme.PrePostRecordingBehavior.PlayAnimation)
                {
                    postRecordAreaCurves = animationRecorder.GetAllPostRecordingMovementCurves(AnimationTimeUtils.FrameToMS(WorkAreaEnd, GetFPS()));
                }
            }
            else
            {
                curves = GetClip().GetAllCurvesSync();
            }

            Dictionary<BotMediaEffector, List<MediaMovementCurve>> mediaCurves = new Dictionary<BotMediaEffector, List<MediaMovementCurve>>();

            //split into media vs other
            foreach (IMovementCurve curve in curves)
            {
                if (curve is MediaMovementCurve)
                {
                    BotMediaEffector effector = curve.GetAnimatableDriver().GetAnimatable() as BotMediaEffector;
                    if (effector.playOnHardware && SerialCommsManager.Instance.GetMetaDataForController(effector.serialController).communicationTypeMetaData.sharedSerialAPIMetadata.audioKeyframeType == SharedCalveVanAPIMetaData.AudioKeyframeType.is2Audio)
                    {
                        if (!mediaCurves.ContainsKey(effector))
                        {
                            mediaCurves.Add(effector, new List<MediaMovementCurve>()); ;
                        }
                        mediaCurves[effector].Add(curve as MediaMovementCurve);
                    }
                }
            }

            // Despite its name this is the playtime playback starts from, in ms.
            long durationMS = AnimationTimeUtils.FrameToMS(selectedFrame, GetFPS());

            //compare offsets
            foreach (BotMediaEffector effector in mediaCurves.Keys)
            {
                mediaCurves[effector].Sort((x, y) => x.GetStartTimeInMS().CompareTo(y.GetStartTimeInMS()));
                int? lastSoundOffsetIndex = null;

                for (int i = 0; i < mediaCurves[effector].Count; i++)
                {
                    MediaMovementCurve curve = mediaCurves[effector][i];
                    long serialOffsetMs = durationMS - curve.startTimeInMS;
                    if (serialOffsetMs < 0)
                    {
                        serialOffsetMs = 0;
                    }
                    curve.serialOffset = serialOffsetMs;

                    if (serialOffsetMs != 0)
                    {
                        lastSoundOffsetIndex = i;
                    }
                }

                if(lastSoundOffsetIndex != null)
                {
                    MediaMovementCurve curveToOffset = mediaCurves[effector][lastSoundOffsetIndex.Value];
                    curveToOffset.OffsetStartTimeInMS((long)curveToOffset.serialOffset);
                }
            }

            //if a curve falls in range, trim it, then add it

            if (selectedFrame != 0 || WorkAreaEnd != AnimationManager.Instance.selectedAnimationClip.durationInFrames)
            {
                List<IMovementCurve> trimmedCurves = new List<IMovementCurve>();

                foreach (var curve in curves)
                {
                    if (curve.FallsInRange(AnimationTimeUtils.FrameToMS(selectedFrame, GetFPS()), AnimationTimeUtils.FrameToMS(WorkAreaEnd, GetFPS())))
                    {
                        curve.Trim(AnimationTimeUtils.FrameToMS(selectedFrame, GetFPS()), AnimationTimeUtils.FrameToMS(WorkAreaEnd, GetFPS()), true);
                        trimmedCurves.Add(curve);
                    }
                }
                curves = trimmedCurves;
            }

            // Sequence length in ms from the start frame to the work-area end.
            long range = AnimationTimeUtils.FrameToMS(WorkAreaEnd, GetFPS()) - AnimationTimeUtils.FrameToMS(selectedFrame, GetFPS());

            MovementManager.Instance.Move(new MovementManager.MovementSequence(curves, HandlePlayEnded,
            HandlePlayProgressed, range), MovementManager.MergeType.CreateNewSequenceAndKeepIncompleteCurves);
            EventsManager.Instance.SendEvent(new UIEvent_AnimationBeganPlaying());
        }
    }

    /// <summary>
    /// Announces the pause before stopping, so listeners hear it even when nothing is playing.
    /// </summary>
    public void RequestPause()
    {
        EventsManager.Instance.SendEvent(new UIEvent_AnimationPauseRequested());
        StopPlay();
    }

    /// <summary>
    /// Only playback or a pre-play jog is stopped, with playhead recovery enabled. The state always
    /// returns to None.
    /// </summary>
    private void StopPlay()
    {
        if (scrubState == ScrubState.Playing || scrubState == ScrubState.PrePlayJog)
        {
            calcuateTimeFromInterrupt = true;
            MovementManager.Instance.Stop();
            calcuateTimeFromInterrupt = false;
        }
        scrubState = ScrubState.None;
        
    }

    /// <summary>
    /// Runs when the playback sequence ends. It notifies tracks, stops hardware movement, and
    /// either loops or finishes any recording.
    /// </summary>
    private void HandlePlayEnded(bool clipCompleted)
    {
        foreach (var track in playExcecutedClip.GetValidTracks())
        {
            track.HandlePlayStopped();
        }

        scrubState = ScrubState.None;
        lastExpressedPlaytime = null;
        EventsManager.Instance.SendEvent(new UIEvent_AnimationStoppedPlaying());

        SerialCommsManager.Instance.StopAllMovement();

        // Looping restarts only when not recording, the clip ran to completion, the clip loops,
        // and it is still the selected clip.
        if (!Recording & clipCompleted && playExcecutedClip.loop && playExcecutedClip == GetClip())
        {
            StartPlay();
        }
        else
        {
            playExcecutedClip = null;
        }
        // Recording ends after the loop check. The recorder is told play ended, dropped, and the
        // motors return to the current playtime.
        if (Recording)
        {
            animationRecorder.PlayEnded();
            animationRecorder = null;
            JogToCurrentPlaytime(false, true);
        }
    }

    /// <summary>
    /// Converts relative movement time to absolute playtime. Example: playStartedFrame 60 at 30 fps
    /// is 2000 ms, so movementTime 500 gives 2500 ms.
    /// </summary>
    private void HandlePlayProgressed(long movementTime)
    {
        long playTime = movementTime + AnimationTimeUtils.FrameToMS(playStartedFrame, GetFPS());
        lastExpressedPlaytime = playTime;
        EventsManager.Instance.SendEvent(new UIEvent_ScrubToPlaytime(playTime));
        selectedFrame = AnimationTimeUtils.MSToFrame(playTime, GetFPS());

        if (Recording)
        {
            animationRecorder.UpdateWhileAnimating(playTime);

            if (postRecordAreaCurves != null)
            {
                // Once playtime reaches the record-area end, the post-record curves are merged
                // into the running sequence, and only once, since the field is then nulled.
                if(playTime >= AnimationTimeUtils.FrameToMS(RecordAreaEnd, GetFPS()))
                {
                    MovementManager.MovementSequence movementSequence = new MovementManager.MovementSequence(postRecordAreaCurves, null, null, 0);
                    MovementManager.Instance.Move(movementSequence, MovementManager.MergeType.MergeNewCurvesIntoExistingSequence);
                    postRecordAreaCurves = null;
                }
            }
        }
    }

    public bool SnapshotRecording()
    {
        return snapshotRecordInProgress;
    }

    /// <summary>
    /// True whenever a recorder exists, which covers both the pre-play jog after StartRecord and an
    /// open snapshot.
    /// </summary>
    public bool Recording
    {
        get
        {
            return animationRecorder != null;
        }
    }

    public bool Playing
    {
        get
        {
            return scrubState == ScrubState.Playing;
        }
    }

    public bool PrePlayJogging
    {
        get
        {
            return scrubState == ScrubState.PrePlayJog;
        }
    }

    /// <summary>
    /// During playback this returns the last progress time, which is finer than the playhead frame.
    /// Otherwise it returns the selected frame in ms.
    /// </summary>
    public long GetCurrentPlaytime()
    {
        if (lastExpressedPlaytime.HasValue)
        {
            return lastExpressedPlaytime.Value;
        }
        return AnimationTimeUtils.FrameToMS(selectedFrame, GetFPS());
    }

    /// <summary>
    /// Must be called every frame: it advances snapshot practice and retries ExcecutePlay while
    /// waiting for the cache.
    /// </summary>
    public void Update()
    {
        if(snapshotRecordInProgress && animationRecorder != null)
        {
            animationRecorder.UpdateWhilePracticing();
        }

        if (scrubState == ScrubState.WaitingForCache)
        {
            ExcecutePlay();
        }
    }

    /// <summary>
    /// Handles a jog request raised through shouldJogToCurrent once per frame, then clears the
    /// flag.
    /// </summary>
    public void LateUpdate()
    {
        if (shouldJogToCurrent)
        {
            JogToCurrentPlaytime(false, true, null);
            shouldJogToCurrent = false;
        }
    }

    /// <summary>
    /// Reads the live targets before ending the recorder session. Saving jogs to that pose and
    /// announces it as keyframe-eligible, and cancelling returns the motors to the playtime.
    /// </summary>
    private void FinalizeSnapshot(bool saveSnapshot)
    {
        List<IAnimatableDriverTarget> liveDrivers = animationRecorder.GetAllLiveDriverTargets();
        animationRecorder.EndNonRecordingRecordingSession();
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingEnded());

        if (saveSnapshot)
        {
            Jogger.SendJog(new Jogger.JogParams(liveDrivers));
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(liveDrivers, null));
        }
        else
        {
            JogToCurrentPlaytime(false, true);
        }

        animationRecorder = null;
        snapshotRecordInProgress = false;
    }

    #endregion
}
