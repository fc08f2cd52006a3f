/*
 * Records live controller input onto an animation clip, and turns analog button readings into
 * movement targets. On each animating update, AnimationRecorder reads targets from the scheme's
 * usable control maps and, near the edges of the record area, may blend them with the clip's own
 * targets. It stores them as timed samples per animatable and sends them to the hardware as an
 * instant jog. PlayEnded fits those samples into keyframes per track and registers every track
 * creation and keyframe insert as a single undo step. The recorder also supplies the clip curves
 * to play before and after the record area. AbstractControlAxis and
 * AnalogButtonMovementControlAxis turn one or two input provider readings into a
 * MovementDriverTarget, following a serializable configuration, and fire a callback when the
 * reading departs from the value cached when signalling began.
 */
using System;
using System.Collections.Generic;
using JalveVio.Core.Events;
using UnityEngine;
using JalveVio.Bottango.Articulation;
using UnityEngine.Video;

/// <summary>
/// Holds the state of one recording or practice session. The constructor prepares sample lists and
/// blend windows. The update methods capture and jog targets, and PlayEnded converts what was
/// captured into undoable keyframe edits.
/// </summary>
public class AnimationRecorder
{
    /// <summary>
    /// Used in PlayEnded only when there is no control scheme. Otherwise the scheme's curveFitError
    /// is used, raised to at least 0.0001.
    /// </summary>
    const float CURVE_FIT_ERROR_DEFAULT = 0.035f;

    /// <summary>
    /// Timed samples per animatable. Keys come from the recording maps in the constructor, or are
    /// added on first sample. PlayEnded processes every key, including keys whose list stayed
    /// empty, and creates a track for each if none exists.
    /// </summary>
    Dictionary<IAnimatable, List<CurveGenerationSample>> samples;

    /// <summary>
    /// True only for the duration of a Jogger.SendJog call. If either update method is entered
    /// again during that call, it clears the flag and returns without reading or sending anything.
    /// </summary>
    bool sleep;

    /// <summary>
    /// Guards the one-time InitializeForRecordingWillBegin / FinalizeAtRecordingEnd pairing.
    /// PlayEnded does not reset it.
    /// </summary>
    bool recordingBegan;
    /// <summary>
    /// Playtime of the first animating update, used in PlayEnded as the start of the exported audio
    /// and to compute its length.
    /// </summary>
    long beganRecordingTime;

    /// <summary>
    /// True in OnFirstInput capture mode until the first map reports input. While set,
    /// UpdateWhileAnimating neither records nor jogs.
    /// </summary>
    bool waitForInput;
    /// <summary>
    /// Frame where recorded keyframes begin. In OnFirstInput mode it is replaced with the playtime
    /// of the first input.
    /// </summary>
    int startFrame;

    /// <summary>
    /// Null while practicing, the last playtime while animating. Readers use GetValueOrDefault, so
    /// a null value counts as 0 ms.
    /// </summary>
    long? playtimeInMS;

    /// <summary>
    /// When set, GetAllRecordingMaps returns only this map and UpdateWhileAnimating never stores
    /// samples, so the session only drives the hardware.
    /// </summary>
    ILiveControlMap soloedMap;

    /// <summary>
    /// Blend-in window in ms. Between its start and end, live targets fade in from the clip's
    /// targets. Equal values mean no blend-in.
    /// </summary>
    long blendInStart;
    long blendInEnd;

    /// <summary>
    /// Blend-out window in ms, ending at the record area end. Live targets fade out toward the
    /// clip's targets across it.
    /// </summary>
    long blendOutStart;
    long blendOutEnd;

    ControlScheme controlScheme;

    /// <summary>
    /// The control scheme may be null. In that case no sample keys or blend windows are set up, and
    /// no map is queried here.
    /// </summary>
    public AnimationRecorder(int startFrame, ControlScheme controlScheme)
    {
        this.startFrame = startFrame;
        this.controlScheme = controlScheme;
        // Read once here for the blend window conversions. OnMapInputOccured reads the FPS again
        // later.
        int fps = AnimationManager.Instance.selectedAnimationClip.FPS;

        samples = new Dictionary<IAnimatable, List<CurveGenerationSample>>();

        if(controlScheme != null)
        {
            // Each distinct animatable of the current recording maps gets an empty sample list, so
            // it gets a track at PlayEnded even if it never produced a target.
            foreach (var animatable in GetRecordingAnimatables(false, false))
            {
                samples.Add(animatable, new List<CurveGenerationSample>());
            }

            // Recording waits for input. Each map will call OnMapInputOccured, which sets the
            // start frame and blend-in at that moment, so no windows are computed here.
            if(controlScheme.captureBehavior == ControlScheme.CaptureBehavior.OnFirstInput)
            {
                waitForInput = true;
                foreach (var map in GetAllRecordingMaps())
                {
                    map.BeginSignalOnInput(OnMapInputOccured);
                }
            }
            else
            {
                if (controlScheme.blendInOut)
                {
                    // x is the blend-in length and y the blend-out length, both in frames. A null
                    // result leaves all four window fields at 0.
                    Vector2Int? blendTime = controlScheme.GetBlendTime();
                    if (blendTime != null)
                    {
                        if (controlScheme.captureBehavior != ControlScheme.CaptureBehavior.OnFirstInput)
                        {
                            blendInStart = AnimationTimeUtils.FrameToMS(startFrame, fps);
                            // Blend lengths of 2 frames or less are treated as none. For example,
                            // x = 10 gives blendInEnd = blendInStart + FrameToMS(10, fps), while x
                            // = 2 collapses the window to a single instant.
                            if (blendTime.Value.x > 2)
                            {
                                blendInEnd = blendInStart + AnimationTimeUtils.FrameToMS(blendTime.Value.x, fps);
                            }
                            else
                            {
                                blendInEnd = blendInStart; //effecctively no blend time
                            }
                        }

                        // Blend-out is anchored to the record area end and extends backward by y
                        // frames.
                        blendOutEnd = AnimationTimeUtils.FrameToMS(AnimationManager.Instance.animationPlayer.RecordAreaEnd, fps);
                        if (blendTime.Value.y > 2)
                        {
                            blendOutStart = blendOutEnd - AnimationTimeUtils.FrameToMS(blendTime.Value.y, fps);
                        }
                        else
                        {
                            blendOutStart = blendOutEnd; //effecctively no blend time
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Soloed session starting at frame 0. soloedMap is assigned only after the chained constructor
    /// has run, so the sample keys and any input callbacks set up there come from the scheme's full
    /// map list.
    /// </summary>
    public AnimationRecorder(ILiveControlMap soloedMap, ControlScheme controlScheme)
        :this(0, controlScheme)
    {
        this.soloedMap = soloedMap;
    }

    /// <summary>
    /// Callback registered on every recording map in OnFirstInput mode. It runs once in effect,
    /// because it first unregisters all maps.
    /// </summary>
    private void OnMapInputOccured()
    {
        foreach (var map in GetAllRecordingMaps())
        {
            map.EndSignalOnInput();
        }

        // playtimeInMS holds the last animating playtime, so recording starts at the frame of the
        // update in which input was detected.
        startFrame = AnimationTimeUtils.MSToFrame(playtimeInMS.GetValueOrDefault(),
            AnimationManager.Instance.selectedAnimationClip.FPS);
        waitForInput = false;

        if (controlScheme.blendInOut)
        {
            Vector2Int? blendTime = controlScheme.GetBlendTime();
            if (blendTime != null)
            {
                // Blend-in restarts at the moment of input rather than at the original start
                // frame, with the same 2-frame threshold. Blend-out is not set here.
                blendInStart = playtimeInMS.GetValueOrDefault();

                if (blendTime.Value.x > 2)
                {
                    blendInEnd = blendInStart + AnimationTimeUtils.FrameToMS(blendTime.Value.x, AnimationManager.Instance.selectedAnimationClip.FPS);
                }
                else
                {
                    blendInEnd = blendInStart; //effecctively no blend time
                }
            }
        }
    }

    /// <summary>
    /// Collects the distinct animatables behind the current recording maps. It can optionally add
    /// each one's sub-animatables and siblings, deduplicated with Contains, so the result preserves
    /// first-seen order. It returns an empty list when there is no control scheme.
    /// </summary>
    private List<IAnimatable> GetRecordingAnimatables(bool includeSubanimatables, bool includeSiblings)
    {
        List<IAnimatable> animatables = new List<IAnimatable>();

        if (controlScheme != null)
        {
            foreach (var map in GetAllRecordingMaps())
            {
                if (!animatables.Contains(map.animatable))
                {
                    animatables.Add(map.animatable);
                }

                if(includeSubanimatables)
                {
                    var subanimatables = map.animatable.GetAnimatableDriver().GetAllSubAnimatables(false, true);
                    foreach (var subanimatable in subanimatables)
                    {
                        if (!animatables.Contains(subanimatable))
                        {
                            animatables.Add(subanimatable);
                        }
                    }
                }

                if (includeSiblings)
                {
                    var subanimatables = map.animatable.GetAnimatableDriver().GetAllSiblingAnimatables();
                    foreach (var subanimatable in subanimatables)
                    {
                        if (!animatables.Contains(subanimatable))
                        {
                            animatables.Add(subanimatable);
                        }
                    }
                }
            }
        }

        return animatables;
    }

    /// <summary>
    /// Returns only the soloed map when there is one. Otherwise it returns the scheme's control
    /// maps minus those whose device is disconnected and those the scheme reports as obscured. In
    /// that case controlScheme must not be null.
    /// </summary>
    List<ILiveControlMap> GetAllRecordingMaps()
    {
        List<ILiveControlMap> recordingMaps = new List<ILiveControlMap>();

        if (soloedMap != null)
        {
            recordingMaps.Add(soloedMap);
        }
        else
        {
            recordingMaps = controlScheme.GetControlMaps(false);

            // Disconnected maps are gathered first and removed afterwards, because removing from
            // recordingMaps while enumerating it would throw.
            List<ILiveControlMap> disconnectedRecordingMaps = new List<ILiveControlMap>();
            foreach (var mapEntry in recordingMaps)
            {
                if (!mapEntry.DeviceConnected)
                {
                    disconnectedRecordingMaps.Add(mapEntry);
                }
            }
            var obscuredMaps = controlScheme.GetObscuredControlMaps();
            foreach (var disconnectedMap in disconnectedRecordingMaps)
            {
                if (recordingMaps.Contains(disconnectedMap))
                {
                    recordingMaps.Remove(disconnectedMap);
                }
            }
            foreach (var obscuredMap in obscuredMaps)
            {
                if (recordingMaps.Contains(obscuredMap))
                {
                    recordingMaps.Remove(obscuredMap);
                }
            }
        }

        return recordingMaps;
    }

    /// <summary>
    /// Decides which recording animatables should be driven from live input before playback starts.
    /// All of them, when the animation is stopped around the recording or the scheme is a snapshot.
    /// With blending, only those that have no track in the clip and so have nothing to blend from.
    /// Otherwise none.
    /// </summary>
    public List<IAnimatable> GetAllAnimatablesThatShowInputBeforePlaying()
    {
        var allRecordingAnimatables = GetRecordingAnimatables(false, false);

        if (controlScheme.SchemePrePostRecordingBehavior == ControlScheme.PrePostRecordingBehavior.StopAnimation ||
            controlScheme.controlSchemeType == ControlScheme.ControlSchemeType.Snapshot)
        {
            return allRecordingAnimatables;
        }
        else
        {
            if(controlScheme.blendInOut)
            {
                var allAnimatables = new List<IAnimatable>();
                foreach (var animatable in allRecordingAnimatables)
                {
                    if(AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(animatable) == null)
                    {
                        allAnimatables.Add(animatable);
                    }
                }
                return allAnimatables;
            }

            return new List<IAnimatable>();
        }
    }

    /// <summary>
    /// Builds the curves to play while recording. Curves of animatables outside the recording set,
    /// including their sub-animatables and siblings, pass through unchanged. Curves of recording
    /// animatables are kept only in PlayAnimation mode, and only the part before the start time.
    /// </summary>
    public List<IMovementCurve> GetAllNonRecordingCurves()
    {
        var movementCurvesToPlay = AnimationManager.Instance.selectedAnimationClip.GetAllCurvesSync();

        if (controlScheme != null)
        {
            var movementCurvesReFiltered = new List<IMovementCurve>();
            var recordingAnimatables = GetRecordingAnimatables(true, true);

            var startTime = AnimationTimeUtils.FrameToMS(startFrame, AnimationManager.Instance.selectedAnimationClip.FPS);
            
            foreach (var curve in movementCurvesToPlay)
            {
                if (recordingAnimatables.Contains(curve.GetAnimatableDriver().GetAnimatable()))
                {
                    if (controlScheme.SchemePrePostRecordingBehavior == ControlScheme.PrePostRecordingBehavior.PlayAnimation)
                    {
                        // A curve straddling the start is cut to end there. For example, with
                        // start 1000 ms, a curve spanning 800–1300 ms is trimmed to 800–1000 ms.
                        // Curves beginning at or after the start are dropped, so live input alone
                        // drives those animatables.
                        if(curve.GetStartTimeInMS() < startTime && curve.GetStartTimeInMS() + curve.GetDurrationInMS() > startTime)
                        {
                            curve.Trim(curve.GetStartTimeInMS(), startTime, false);
                            movementCurvesReFiltered.Add(curve);
                        }
                        else if (curve.GetStartTimeInMS() + curve.GetDurrationInMS() <= startTime)
                        {
                            movementCurvesReFiltered.Add(curve);
                        }
                    }
                }
                else
                {
                    movementCurvesReFiltered.Add(curve);
                }
            }

            return movementCurvesReFiltered;
        }

        return movementCurvesToPlay;
    }

    /// <summary>
    /// Builds the curves to play after the record area, with times relative to its end. It returns
    /// null in StopAnimation mode, so callers must handle null. Only curves of recording
    /// animatables, sub-animatables and siblings are returned.
    /// </summary>
    public List<IMovementCurve> GetAllPostRecordingMovementCurves(long workAreaEndTimeInMS)
    {
        if(controlScheme.SchemePrePostRecordingBehavior == ControlScheme.PrePostRecordingBehavior.StopAnimation)
        {
            return null;
        }

        var movementCurvesToPlay = AnimationManager.Instance.selectedAnimationClip.GetAllCurvesSync();

        // When the work area ends before the clip, curves reaching past it are cut at the work
        // area end, and curves outside 0..workAreaEnd are dropped.
        if(AnimationTimeUtils.MSToFrame(workAreaEndTimeInMS, AnimationManager.Instance.selectedAnimationClip.FPS) < 
            AnimationManager.Instance.selectedAnimationClip.durationInFrames)
        {
            var newMovementCurvesToPlay = new List<IMovementCurve>();
            foreach (var curve in movementCurvesToPlay)
            {
                if (curve.FallsInRange(0, workAreaEndTimeInMS))
                {
                    curve.Trim(0, workAreaEndTimeInMS, false);
                    newMovementCurvesToPlay.Add(curve);
                }
            }
            movementCurvesToPlay = newMovementCurvesToPlay;
        }

        var movementCurvesReFiltered = new List<IMovementCurve>();
        var recordingAnimatables = GetRecordingAnimatables(true, true);
        foreach (var curve in movementCurvesToPlay)
        {
            if (recordingAnimatables.Contains(curve.GetAnimatableDriver().GetAnimatable()))
            {
                var recordAreaEndInMS = AnimationTimeUtils.FrameToMS(AnimationManager.Instance.animationPlayer.RecordAreaEnd, 
                    AnimationManager.Instance.selectedAnimationClip.FPS);
                var startTime = curve.GetStartTimeInMS();
                var endTime = curve.GetStartTimeInMS() + curve.GetDurrationInMS();
                // A curve crossing the record area end keeps only its later part. A curve starting
                // after it is shifted, so with the end at 5000 ms a curve at 6000–7000 ms becomes
                // 1000–2000 ms. Curves ending by the record area end are dropped.
                if (startTime < recordAreaEndInMS && endTime > recordAreaEndInMS)
                {
                    curve.Trim(recordAreaEndInMS, endTime, true);
                    movementCurvesReFiltered.Add(curve);
                }
                else if (startTime >= recordAreaEndInMS)
                {
                    curve.OffsetStartTimeInMS(-1 * recordAreaEndInMS);
                    movementCurvesReFiltered.Add(curve);
                }

                //if its part of the recording, we've already heavily filtered by the whole thing
            }
        }

        return movementCurvesReFiltered;
    }

    /// <summary>
    /// Practice mode: sends current live targets to the hardware with no sampling. Clearing
    /// playtimeInMS marks that no animation time is known.
    /// </summary>
    public void UpdateWhilePracticing()
    {
        playtimeInMS = null;

        if (sleep)
        {
            sleep = false;
            return;
        }

        // Instant jog merged into the existing movement sequence, so live targets take effect
        // immediately rather than replacing the sequence.
        Jogger.JogParams jogParams = new Jogger.JogParams(GetAllLiveDriverTargets());
        jogParams.instant = true;
        jogParams.mergeType = MovementManager.MergeType.MergeNewCurvesIntoExistingSequence;
        sleep = true;
        Jogger.SendJog(jogParams);
        sleep = false;
    }

    /// <summary>
    /// Starts the scheme's recording state outside of playback, with optional starting targets.
    /// Repeated calls do nothing until EndNonRecordingRecordingSession resets the flag.
    /// </summary>
    public void InitializeRecordingNow(List<IAnimatableDriverTarget> overrideStartTargets)
    {
        if (!recordingBegan)
        {
            if(controlScheme != null)
            {
                controlScheme.InitializeForRecordingWillBegin(overrideStartTargets, null);
            }
            recordingBegan = true;
        }
    }

    /// <summary>
    /// Counterpart of InitializeRecordingNow. It finalizes the scheme only if a session had begun,
    /// so unpaired calls do nothing.
    /// </summary>
    public void EndNonRecordingRecordingSession()
    {
        if (recordingBegan)
        {
            if (controlScheme != null)
            {
                controlScheme.FinalizeAtRecordingEnd();
            }
            recordingBegan = false;
        }
    }

    /// <summary>
    /// Per-tick capture during playback. In order, it initializes the scheme on the first call and
    /// returns early outside the record area in PlayAnimation mode. It then reads live targets,
    /// blends them inside the blend windows, stores samples when allowed, and jogs the resulting
    /// targets.
    /// </summary>
    public void UpdateWhileAnimating(long playtimeInMS)
    {
        this.playtimeInMS = playtimeInMS;

        if (sleep)
        {
            sleep = false;
            return;
        }

        if(!recordingBegan)
        {
            if (controlScheme != null)
            {
                // The scheme is told how long recording will last: record area end minus current
                // playtime. For example, an end of 5000 ms and a playtime of 1200 ms gives 3800
                // ms.
                long recordDurationInMS = AnimationTimeUtils.FrameToMS(AnimationManager.Instance.animationPlayer.RecordAreaEnd, 
                    AnimationManager.Instance.selectedAnimationClip.FPS) - playtimeInMS;
                controlScheme.InitializeForRecordingWillBegin(new List<IAnimatableDriverTarget>(), recordDurationInMS);

                beganRecordingTime = playtimeInMS;
            }
            recordingBegan = true;
        }

        bool isPlaytimeInRecord = false;
        // Both bounds are inclusive. Outside the record area in StopAnimation mode, live targets
        // are still jogged but not sampled.
        if (playtimeInMS >= AnimationTimeUtils.FrameToMS(AnimationManager.Instance.animationPlayer.RecordAreaStart, 
            AnimationManager.Instance.selectedAnimationClip.FPS) 
            && playtimeInMS <= AnimationTimeUtils.FrameToMS(AnimationManager.Instance.animationPlayer.RecordAreaEnd, 
            AnimationManager.Instance.selectedAnimationClip.FPS))
        {
            isPlaytimeInRecord = true;
        }

        if(!isPlaytimeInRecord && controlScheme.SchemePrePostRecordingBehavior == ControlScheme.PrePostRecordingBehavior.PlayAnimation)
        {
            return;
        }

        // Targets are read before the waitForInput check, so map reads happen even while recording
        // waits for its first input.
        var targets = GetAllLiveDriverTargets();

        if (!waitForInput)
        {
            if (targets.Count > 0)
            {
                // Samples are kept only when not soloed, inside the record area, and not in
                // rehearsal capture mode. Jogging happens either way.
                bool shouldSampleBeRecorded = true;
                if (soloedMap != null)
                {
                    shouldSampleBeRecorded = false;
                }
                if (!isPlaytimeInRecord)
                {
                    shouldSampleBeRecorded = false;
                }
                if(controlScheme.captureBehavior == ControlScheme.CaptureBehavior.Rehersal)
                {
                    shouldSampleBeRecorded = false;
                }

                if (controlScheme.blendInOut)
                {
                    if((playtimeInMS >= blendInStart && playtimeInMS <= blendInEnd)
                        || (playtimeInMS >= blendOutStart && playtimeInMS <= blendOutEnd)) 
                    {
                        // The clip's targets at this playtime are the blend partner. The first
                        // clip target with the same animatable is used, and live targets with no
                        // partner pass through unchanged.
                        var curvesFromClip = AnimationManager.Instance.selectedAnimationClip.GetTargetsForPlaytime(playtimeInMS);
                        var newTargets = new List<IAnimatableDriverTarget>();

                        foreach (var target in targets)
                        {
                            IAnimatableDriverTarget clipTargetToBlendWith = null;

                            foreach (var clipTarget in curvesFromClip)
                            {
                                if(clipTarget.GetAnimatableDriver().GetAnimatable() == target.GetAnimatableDriver().GetAnimatable())
                                {
                                    clipTargetToBlendWith = clipTarget;
                                    break;
                                }
                            }

                            if(clipTargetToBlendWith != null)
                            {
                                float blend = 0;
                                if (playtimeInMS >= blendInStart && playtimeInMS <= blendInEnd)
                                {
                                    // Arguments are reversed for blend-in, so clip weight is 1 at
                                    // blendInStart and 0 at blendInEnd. With 1000–2000 ms and
                                    // playtime 1250, the clip gets 0.75 and live input 0.25. When
                                    // start equals end, Unity's InverseLerp returns 0 and live
                                    // input gets full weight.
                                    blend = Mathf.InverseLerp(blendInEnd, blendInStart, playtimeInMS);
                                }
                                else
                                {
                                    // Blend-out rises from 0 at blendOutStart to 1 at blendOutEnd.
                                    // With 4000–5000 ms and playtime 4500, each side gets 0.5.
                                    blend = Mathf.InverseLerp(blendOutStart, blendOutEnd, playtimeInMS);
                                }

                                Dictionary<IAnimatableDriverTarget, float> targetPair = new Dictionary<IAnimatableDriverTarget, float>();
                                targetPair.Add(target, 1f - blend);
                                targetPair.Add(clipTargetToBlendWith, blend);

                                newTargets.Add(DriverTargetBlender.Blend(targetPair));
                            }
                            else
                            {
                                newTargets.Add(target);
                            }

                        }


                        // The blended targets replace the live ones, so the same values are both
                        // sampled and sent to the hardware.
                        targets = new List<IAnimatableDriverTarget>();
                        targets.AddRange(newTargets);

                    }
                }

                if (shouldSampleBeRecorded)
                {
                    foreach (var target in targets)
                    {
                        // Keys are created from the recording maps in the constructor, and added
                        // here for maps that become available later.
                        if (!samples.ContainsKey(target.GetAnimatableDriver().GetAnimatable()))
                        {
                            samples.Add(target.GetAnimatableDriver().GetAnimatable(), new List<CurveGenerationSample>());
                        }
                        samples[target.GetAnimatableDriver().GetAnimatable()].Add(new CurveGenerationSample(playtimeInMS, target));
                    }
                }

                

                Jogger.JogParams jogParams = new Jogger.JogParams(targets);
                jogParams.instant = true;
                jogParams.mergeType = MovementManager.MergeType.MergeNewCurvesIntoExistingSequence;
                sleep = true;
                Jogger.SendJog(jogParams);
                sleep = false;
            }
        }
    }

    /// <summary>
    /// Current target of each recording map, with null targets skipped. It returns an empty list
    /// when there is neither a scheme nor a soloed map.
    /// </summary>
    public List<IAnimatableDriverTarget> GetAllLiveDriverTargets()
    {
        List<IAnimatableDriverTarget> targetsToReturn = new List<IAnimatableDriverTarget>();
        if(controlScheme != null || soloedMap != null)
        {
            var maps = GetAllRecordingMaps();
            foreach (var map in maps)
            {
                IAnimatableDriverTarget target = map.GetTarget();
                if (target != null)
                {
                    targetsToReturn.Add(target);
                }
            }
        }
        return targetsToReturn;
    }

    /// <summary>
    /// Like GetAllLiveDriverTargets, but for maps whose animatable appears in overrideTargets, it
    /// asks for a target built incrementally from that override. It requires a control scheme;
    /// without one the result is empty even if a map is soloed.
    /// </summary>
    public List<IAnimatableDriverTarget> GetAllLiveDriverTargetsWithIncrementalAtOverrideTarget(List<IAnimatableDriverTarget> overrideTargets,
        bool includeNonImmediatelyReadableInputProviders)
    {
        List<IAnimatableDriverTarget> targetsToReturn = new List<IAnimatableDriverTarget>();
        if (controlScheme != null)
        {
            var maps = GetAllRecordingMaps();
            foreach (var map in maps)
            {
                IAnimatableDriverTarget overrideTarget = null;
                foreach (var overrideTargetOption in overrideTargets)
                {
                    if (overrideTargetOption.GetAnimatableDriver().GetAnimatable() == map.animatable)
                    {
                        overrideTarget = overrideTargetOption;
                        break;
                    }
                }

                // Only the first override target with the map's animatable is used.
                IAnimatableDriverTarget target = overrideTarget == null ? 
                    map.GetTarget() : map.GetTargetWithIncrementalOverride(overrideTarget);

                if (target != null)
                {
                    if(!includeNonImmediatelyReadableInputProviders)
                    {
                        // The readability check runs only when binding 0 has a provider. Then the
                        // map is skipped if any binding's provider is not immediately readable,
                        // and bindings without a provider are ignored.
                        if (map.GetInputProviderAtBindingIndex(0) != null)
                        {
                            bool foundNonDirectReadInputProvider = false;
                            var bindingIndexes = map.GetAllBindingIndexes(true);
                            foreach (var bindingIndex in bindingIndexes)
                            {
                                var inputProvider = map.GetInputProviderAtBindingIndex(bindingIndex);
                                if (inputProvider != null)
                                {
                                    if (!inputProvider.ImmediateReadable())
                                    {
                                        foundNonDirectReadInputProvider = true;
                                        break;
                                    }
                                }
                            }

                            if (foundNonDirectReadInputProvider)
                            {
                                continue;
                            }
                        }
                    }

                    targetsToReturn.Add(target);
                }
            }
        }
        return targetsToReturn;
    }


    /// <summary>
    /// Ends the session: stops input signalling, finalizes the scheme and exports any recorded
    /// audio. It then turns each animatable's samples into keyframes and registers every change as
    /// one undo command.
    /// </summary>
    public void PlayEnded()
    {
        if (waitForInput)
        {
            foreach (var map in GetAllRecordingMaps())
            {
                map.EndSignalOnInput();
            }
        }

        if (controlScheme != null)
        {
            controlScheme.FinalizeAtRecordingEnd();
            if(controlScheme.AudioWasRecorded())
            {
                // Audio starts at the frame of the first animating update and lasts until the last
                // playtime. For example, 1200 ms to 4800 ms gives 3600 ms.
                MediaManager.Instance.ExportRecordedAudioClip(
                    AnimationTimeUtils.MSToFrame(beganRecordingTime, 
                        AnimationManager.Instance.selectedAnimationClip.FPS), 
                    playtimeInMS.GetValueOrDefault() - beganRecordingTime);
            }
        }

        List<AnimationTrackAddedCommandState> trackAddCommands = new List<AnimationTrackAddedCommandState>();
        List<MultipleCommandWrapper> keyframeRecordingCommands = new List<MultipleCommandWrapper>();
        foreach (var animatable in samples.Keys)
        {
            var track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(animatable);
            // An animatable with samples but no track gets a new track, added to the clip and
            // announced to the UI. Its creation is recorded so that undoing also removes the
            // track.
            if (track == null)
            {
                track = animatable.CreateNewTrack(AnimationManager.Instance.selectedAnimationClip);
                AnimationManager.Instance.selectedAnimationClip.AddTrack(track);
                EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_AnimationTrackCreated(track));
                trackAddCommands.Add(new AnimationTrackAddedCommandState(track));
            }

            float curveError = CURVE_FIT_ERROR_DEFAULT;
            if(controlScheme != null)
            {
                curveError = controlScheme.curveFitError;
                // A zero or negative scheme value is raised to 0.0001 before being passed to the
                // keyframe generator.
                if(curveError < 0.0001f)
                {
                    curveError = 0.0001f;
                }
            }

            SamplesToKeyframesGenerator sampleGenerator = new SamplesToKeyframesGenerator(samples[animatable], 
                track, curveError);

            var keyframesToRegister = sampleGenerator.GenerateKeyframes();

            // Keyframes are inserted between startFrame and the last playtime's frame, clamped to
            // the record area end when playback ran past it.
            int endFrame = AnimationTimeUtils.MSToFrame(playtimeInMS.GetValueOrDefault(), AnimationManager.Instance.selectedAnimationClip.FPS);
            if(endFrame > AnimationManager.Instance.animationPlayer.RecordAreaEnd)
            {
                endFrame = AnimationManager.Instance.animationPlayer.RecordAreaEnd;
            }

            // The generator returns keyframes grouped by track, and each track's insert yields its
            // own command.
            foreach(var animationTrack in keyframesToRegister.Keys)
            {
                var recordingCommand = animationTrack.InsertRecordedKeyframes(startFrame, endFrame, keyframesToRegister[animationTrack]);
                keyframeRecordingCommands.Add(recordingCommand);
            }
        }

        // Track additions are placed before keyframe inserts in the combined command.
        List<ICommandState> allCommands = new List<ICommandState>();
        foreach (var command in trackAddCommands)
        {
            allCommands.Add(command);
        }
        foreach (var command in keyframeRecordingCommands)
        {
            allCommands.Add(command);
        }

        MultipleCommandWrapper multiCommand = new MultipleCommandWrapper(allCommands, "Live Input Recorded");
        StudioUndo.Instance.RegisterCommandState(multiCommand);
    }
}

/// <summary>
/// Base for live control axes: it stores the owning map, input providers and configuration, and
/// manages the input-detection callback. Subclasses build their configuration in
/// CreateOrRestoreConfiguration and compute targets in GetTarget.
/// </summary>
public abstract class AbstractControlAxis : ILiveControlAxis
{
    public List<IControlMapInputProvider> inputProviders;
    public ILiveControlAxisSerializedConfiguration configuration;
    protected ILiveControlMap controlMap;
    /// <summary>
    /// Non-null only between BeginCallbackOnInput and EndSignalOnInput. Subclass GetTarget calls it
    /// when the reading differs from cachedPreInputTarget.
    /// </summary>
    protected Action onInputCallback;

    protected IAnimatableDriverTarget cachedPreInputTarget;

    protected AbstractControlAxis()
    {
    }

    public void Dispose()
    {

    }

    public ILiveControlAxisSerializedConfiguration GetSerializedConfiguration()
    {
        return configuration;
    }

    /// <summary>
    /// Stores the map and providers before calling CreateOrRestoreConfiguration, so subclasses can
    /// rely on them there.
    /// </summary>
    public virtual void Configure(ILiveControlMap controlMap, List<IControlMapInputProvider> inputProviders, 
        ILiveControlAxisSerializedConfiguration configuration)
    {
        this.controlMap = controlMap;
        this.inputProviders = inputProviders;
        CreateOrRestoreConfiguration(configuration);
    }

    public abstract void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration);

    public abstract IAnimatableDriverTarget GetTarget(IAnimatableDriver driver);

    public abstract int GetNumerOfExpectedBindings();

    public abstract List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType();

    public virtual void RetargetToOverrideStartIfAppropriate(IAnimatableDriverTarget overrideStartTarget)
    {

    }

    /// <summary>
    /// The callback is cleared before caching, so the GetTarget(null) call that captures the
    /// pre-input value cannot fire the earlier callback. It is attached only afterwards.
    /// </summary>
    public virtual void BeginCallbackOnInput(Action onInput)
    {
        onInputCallback = null;
        cachedPreInputTarget = GetTarget(null);
        onInputCallback = onInput;
    }

    /// <summary>
    /// Clears both the callback and the cached value, so later GetTarget calls no longer compare or
    /// signal.
    /// </summary>
    public void EndSignalOnInput()
    {
        onInputCallback = null;
        cachedPreInputTarget = null;
    }

    public virtual bool IsIncremental()
    {
        return false;
    }
}

/// <summary>
/// Movement axis fed by one or two analog buttons. Its configuration selects absolute, ranged,
/// two-button or two-button incremental behaviour.
/// </summary>
public class AnalogButtonMovementControlAxis : AbstractControlAxis
{
    //for the analog button incremental ones
    protected float lastIncrementalMovement;
    /// <summary>
    /// Per-second rate at speed 100. For example, one button fully pressed with speed 100 over a
    /// 0.02 s frame moves by 0.02.
    /// </summary>
    protected float maxMovementPerSecond = 1f;

    /// <summary>
    /// Processing settings for reading the first provider only. Its smoothing comes from the
    /// configuration on each read, and CreateOrRestoreConfiguration sets its clamp range to 0..1.
    /// The second provider is read with null.
    /// </summary>
    InputSystemProcessingConfig configPassThrough = new InputSystemProcessingConfig();

    /// <summary>
    /// Two bindings for both two-button modes, one otherwise. It expects configuration to already
    /// be the analog button type, which CreateOrRestoreConfiguration ensures.
    /// </summary>
    public override int GetNumerOfExpectedBindings()
    {
        AnalogButtonMovementControlAxis_SerializedConfiguration specificConfiguration = 
            configuration as AnalogButtonMovementControlAxis_SerializedConfiguration;

        if (specificConfiguration.controlType == AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButton
            || specificConfiguration.controlType == AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButtonIncremental)
        {
            return 2;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Reads the first provider, maps it to a movement value according to the control type, wraps
    /// it in a MovementDriverTarget and, while signalling, fires the input callback if the value
    /// changed.
    /// </summary>
    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        float movement = 0;

        AnalogButtonMovementControlAxis_SerializedConfiguration specificConfiguration
            = configuration as AnalogButtonMovementControlAxis_SerializedConfiguration;

        configPassThrough.smoothingMaster = specificConfiguration.smoothingMaster;

        float axis1Input = inputProviders[0].ReadCurrent(configPassThrough);

        switch (specificConfiguration.controlType)
        {
            case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.Absolute:
                if(specificConfiguration.inverted)
                {
                    // Inversion only affects Absolute mode. A reading of 0.3 becomes 0.7.
                    movement = 1 - axis1Input;
                }
                else
                {
                    movement = axis1Input;
                }
                break;
            case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.RangedAbsolute:
                // Mathf.Lerp clamps its input to 0..1. With minRange 0.2 and maxRange 0.8, a
                // reading of 0.5 gives 0.5, and a reading of 1 gives 0.8.
                movement = Mathf.Lerp(specificConfiguration.minRange, specificConfiguration.maxRange, axis1Input);
                break;
            case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButton:
                // If the second button is disconnected, the value holds at the neutral position.
                if(!inputProviders[1].Connected())
                {
                    movement = specificConfiguration.neutralTwoButton;
                }
                else
                {
                    float axis2Input = inputProviders[1].ReadCurrent(null);

                    // The difference between the two buttons moves away from neutral: toward
                    // maxRange when button 2 is stronger, toward minRange when button 1 is. With
                    // neutral 0.5, max 1, button 2 at 0.8 and button 1 at 0.2, the difference 0.6
                    // gives 0.8. Equal readings give neutral.
                    if (axis2Input > axis1Input)
                    {
                        float diff = axis2Input - axis1Input;
                        movement = Mathf.Lerp(specificConfiguration.neutralTwoButton, specificConfiguration.maxRange, diff);
                    }
                    else if (axis1Input > axis2Input)
                    {
                        float diff = axis1Input - axis2Input;
                        movement = Mathf.Lerp(specificConfiguration.neutralTwoButton, specificConfiguration.minRange, diff);
                    }
                    else
                    {
                        movement = specificConfiguration.neutralTwoButton;
                    }
                }
                break;
            case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButtonIncremental:
                if (!inputProviders[1].Connected())
                {
                    // If the second button is disconnected, the value sits at the middle of the
                    // range.
                    movement = Mathf.Lerp(specificConfiguration.minRange, specificConfiguration.maxRange, 0.5f);
                }
                else
                {
                    float axis2Input = inputProviders[1].ReadCurrent(null);
                    float timeDelta = Time.deltaTime;

                    float movementDelta = 0;
                    // The sign is chosen so that button 2 always moves toward maxRange and button
                    // 1 toward minRange, even when minRange is greater than maxRange.
                    if (specificConfiguration.minRange <= specificConfiguration.maxRange)
                    {
                        movementDelta = axis1Input * -1 + axis2Input;
                    }
                    else
                    {
                        movementDelta = axis1Input + axis2Input * -1;
                    }
                    // Scaling by Time.deltaTime makes the rate per second rather than per frame.
                    // Speed is a percentage of maxMovementPerSecond.
                    lastIncrementalMovement += movementDelta * maxMovementPerSecond * timeDelta * (specificConfiguration.speed / 100f);

                    // Mathf.Clamp needs its lower bound first, so the bounds are ordered before
                    // clamping to keep the value within the configured range.
                    if (specificConfiguration.minRange > specificConfiguration.maxRange)
                    {
                        lastIncrementalMovement = Mathf.Clamp(lastIncrementalMovement, specificConfiguration.maxRange, specificConfiguration.minRange);
                    }
                    else
                    {
                        lastIncrementalMovement = Mathf.Clamp(lastIncrementalMovement, specificConfiguration.minRange, specificConfiguration.maxRange);
                    }
                    movement = lastIncrementalMovement;
                }
                break;
            default:
                movement = 0;
                break;
        }

        // Recorded for every mode, not just incremental, so switching to incremental starts from
        // the current output.
        lastIncrementalMovement = movement;

        MovementDriverTarget movementDriverTarget = new MovementDriverTarget(driver, movement);

        if (onInputCallback != null)
        {
            // The callback fires whenever the value is not approximately equal to the one cached
            // at BeginCallbackOnInput. The cached target must therefore be a MovementDriverTarget
            // produced by this method.
            if(!Mathf.Approximately((cachedPreInputTarget as MovementDriverTarget).targetMovement, movementDriverTarget.targetMovement))
            {
                onInputCallback();
            }
        }

        return movementDriverTarget; 
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.Analog };
    }

    /// <summary>
    /// A matching configuration is stored as the same instance. A null or mismatched one is
    /// replaced by defaults: Absolute, not inverted, range 0..1, neutral 0.5, speed 100, no
    /// smoothing.
    /// </summary>
    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
    {
        if (configuration != null)
        {
            if (configuration is AnalogButtonMovementControlAxis_SerializedConfiguration)
            {
                this.configuration = configuration;
            }
            else
            {
                this.configuration = new AnalogButtonMovementControlAxis_SerializedConfiguration();
                (this.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration).controlType =
                    AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.Absolute;
                (this.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration).inverted = false;
                (this.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration).maxRange = 1f;
                (this.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration).minRange = 0;
                (this.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration).neutralTwoButton = 0.5f;
                (this.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration).speed = 100;
                (this.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration).smoothingMaster = 0;
            }
        }
        else
        {
            this.configuration = new AnalogButtonMovementControlAxis_SerializedConfiguration();
            (this.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration).controlType =
                AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.Absolute;
            (this.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration).inverted = false;
            (this.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration).maxRange = 1f;
            (this.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration).minRange = 0;
            (this.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration).neutralTwoButton = 0.5f;
            (this.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration).speed = 100;
            (this.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration).smoothingMaster = 0;
        }

        // Readings of the first provider are clamped to 0..1 during smoothing, matching the 0..1
        // inputs the Lerp calls expect.
        configPassThrough.smoothingClampRange = new Vector2(0, 1);
    }

    /// <summary>
    /// Only the two-button incremental mode accumulates over time. The others derive each value
    /// from the current readings alone.
    /// </summary>
    public override bool IsIncremental()
    {
        var movementControlAxis = configuration as AnalogButtonMovementControlAxis_SerializedConfiguration;

        return movementControlAxis.controlType == AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButtonIncremental;
    }

    /// <summary>
    /// For an incremental axis given a movement target, it seeds the accumulator with that target's
    /// movement, so incremental control starts from the override position instead of the last
    /// output.
    /// </summary>
    public override void RetargetToOverrideStartIfAppropriate(IAnimatableDriverTarget overrideStartTarget)
    {
        base.RetargetToOverrideStartIfAppropriate(overrideStartTarget);

        if (overrideStartTarget != null)
        {
            if (IsIncremental())
            {
                if (overrideStartTarget is MovementDriverTarget)
                {
                    this.lastIncrementalMovement = (overrideStartTarget as MovementDriverTarget).targetMovement;
                }
            }
        }
    }
}

/// <summary>
/// Persisted settings of an analog button movement axis. minRange and maxRange may be given in
/// either order, and speed is a percentage.
/// </summary>
public class AnalogButtonMovementControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    public enum ControlType
    {
        Absolute,
        RangedAbsolute,
        TwoAnalogButton,
        TwoAnalogButtonIncremental
    }

    public ControlType controlType;
    public bool inverted;
    public float minRange;
    public float maxRange;
    public float speed;
    public float neutralTwoButton;
    public float smoothingMaster;

    /// <summary>
    /// Returns a new instance with all seven fields copied, so edits to the copy leave the original
    /// unchanged.
    /// </summary>
    public ILiveControlAxisSerializedConfiguration Clone()
    {
        return new AnalogButtonMovementControlAxis_SerializedConfiguration
        {
            controlType = controlType,
            inverted = inverted,
            minRange = minRange,
            maxRange = maxRange,
            speed = speed,
            neutralTwoButton = neutralTwoButton,
            smoothingMaster = smoothingMaster,
        };
    }

    /// <summary>
    /// Same count as GetNumerOfExpectedBindings: two for the two-button modes, one otherwise.
    /// </summary>
    public int GetNumberOfDisconnectedBindings()
    {
        if (controlType == ControlType.TwoAnalogButton || controlType == ControlType.TwoAnalogButtonIncremental)
        {
            return 2;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Single-binding modes get no label. With two bindings, index 0 is labelled "Btn 1" and any
    /// other index "Btn 2".
    /// </summary>
    public string GetBindingDescription(int binding)
    {
        if(GetNumberOfDisconnectedBindings() == 1)
        {
            return "";
        }
        else
        {
            if(binding == 0)
            {
                return "Btn 1";
            }
            else
            {
                return "Btn 2";
            }
        }
    }
}
