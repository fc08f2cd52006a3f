/*
 * Plays movement sequences. MovementManager holds at most one in-progress MovementSequence, starts
 * it, ticks it each frame and stops it, and Move uses MergeType to decide whether a new sequence
 * replaces the current one, absorbs its unfinished curves, or is merged into it. A sequence keeps
 * its curves per driver, sorted by start time, and runs leader/follower post-processors on them in
 * its constructor. It queues hardware requests between BeginModifyCurveSet and EndModifyCurveSet
 * on each serial controller involved, then evaluates each driver's active curve against
 * SerialTime. File-opening events block Move until a project load or a file-opened event arrives.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using System;
using CalveVan;
using System.Runtime;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using JalveVio.Bottango;

/// <summary>
/// A singleton that handles the playback of movements for in the Bottango application.
/// </summary>
public class MovementManager : MonoBehaviour, IEventResponder
{
    /// <summary>
    /// Set while a file is being opened; while it is set, Move ignores every request.
    /// </summary>
    bool block;
    #region singleton
    private static MovementManager _instance;
    public static MovementManager Instance
    {
        get
        {
            // FindObjectOfType searches again on each access while no instance has been found.
            if (_instance == null)
            {
                _instance = FindObjectOfType<MovementManager>();
            }
            return _instance;
        }
    }
    #endregion

    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDestroy()
    {
        // Unregistering is skipped when no EventsManager instance is available.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    /// <summary>
    /// Replace stops hardware and reports the old sequence ended. CreateNew stops hardware and
    /// carries over the old sequence's unfinished curves for drivers the new one leaves untouched.
    /// Merge time-shifts the new curves into the running sequence.
    /// </summary>
    public enum MergeType
    {
        ReplaceSequenceAndIgnoreExistingCurves,
        CreateNewSequenceAndKeepIncompleteCurves,
        MergeNewCurvesIntoExistingSequence
    }

    public MovementSequence inProgressSequence { get; private set; }

    public void Move(MovementSequence movementSequence, MergeType mergeType)
    {
        if (block)
        {
            return;
        }

        if (inProgressSequence != null)
        {
            if (mergeType == MergeType.ReplaceSequenceAndIgnoreExistingCurves)
            {
                SerialCommsManager.Instance.StopAllMovement();
                if (inProgressSequence.onComplete != null)
                {
                    // The old sequence is told whether it reached its end, but its Stop is not
                    // called; the field is simply overwritten below.
                    inProgressSequence.onComplete(inProgressSequence.IsComplete());
                }
            }
            else if (mergeType == MergeType.CreateNewSequenceAndKeepIncompleteCurves)
            {
                SerialCommsManager.Instance.StopAllMovement();

                List<IMovementCurve> danglingCurves = new List<IMovementCurve>();
                if (!inProgressSequence.IsComplete())
                {
                    // Only curves that have not finished are kept, each trimmed from the current
                    // playback time to the old sequence's duration.
                    danglingCurves = inProgressSequence.TrimForMerge();
                }

                // The old listeners are chained onto the new sequence, so they hear its updates
                // and completion.
                movementSequence.onComplete += inProgressSequence.onComplete;
                movementSequence.onUpdate += inProgressSequence.onUpdate;

                movementSequence.MergeWithDanglingCurves(danglingCurves);

            }
            else if (mergeType == MergeType.MergeNewCurvesIntoExistingSequence)
            {
                // The running sequence absorbs the curves, so the new sequence object is never
                // started.
                inProgressSequence.MergeWithMovementSequence(movementSequence);
                return;
            }
        }

        // This is assigned before Start because the Update inside Start can complete a zero-length
        // sequence, and that sequence's Stop then resets this field to null.
        inProgressSequence = movementSequence;
        inProgressSequence.Start(this);

        return;
    }

    public void Update()
    {
        if (inProgressSequence != null)
        {
            inProgressSequence.Update();
        }
    }

    public void Stop()
    {
        if (inProgressSequence != null)
        {
            SerialCommsManager.Instance.StopAllMovement();

            MovementSequence sequenceToStop = inProgressSequence;
            // The field is cleared before the sequence's own Stop runs its onComplete callback.
            inProgressSequence = null;
            sequenceToStop.Stop();
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        // Any event other than these three leaves the block state unchanged.
        if(baseEvent is UIEvent_ClearForFileOpening)
        {
            Stop();
            block = true;
            return;
        }
        else if (!(baseEvent is UIEvent_NewProjectLoaded) &&

            !(baseEvent  is UIEvent_FileOpened))
        {
                return;
        }
        block = false;        
    }

    public class MovementSequence
    {
        public List<IMovementCurve> curvesToPlay;
        /// <summary>
        /// Each driver's curves are sorted by start time, which lets playback pick one active curve
        /// per driver.
        /// </summary>
        private Dictionary<IAnimatableDriver, List<IMovementCurve>> driversToCurvesInOrder;
        public Action<bool> onComplete;
        public Action<long> onUpdate;
        /// <summary>
        /// This is the latest curve end in ms after sequence start, and it is never below the
        /// minimum duration passed in.
        /// </summary>
        private long durationInMS;
        private long currentTimeInMS;
        private long startSerialTime;

        private MovementManager movementManager;

        public MovementSequence(List<IMovementCurve> curvesToPlay, Action<bool> onComplete, Action<long> onUpdate, long minimumDurationInMS)
        {
            this.curvesToPlay = curvesToPlay;
            this.onComplete = onComplete;
            this.onUpdate = onUpdate;

            driversToCurvesInOrder = new Dictionary<IAnimatableDriver, List<IMovementCurve>>();
            foreach (IMovementCurve curve in curvesToPlay)
            {
                // Example: a curve starting at 500 ms that lasts 1000 ms raises the duration to
                // 1500 ms.
                if (durationInMS < curve.GetStartTimeInMS() + curve.GetDurrationInMS())
                {
                    durationInMS = curve.GetStartTimeInMS() + curve.GetDurrationInMS();
                }

                if (!driversToCurvesInOrder.ContainsKey(curve.GetAnimatableDriver()))
                {
                    driversToCurvesInOrder.Add(curve.GetAnimatableDriver(), new List<IMovementCurve>());
                }

                driversToCurvesInOrder[curve.GetAnimatableDriver()].Add(curve);
            }

            List<IAnimatableDriver> drivers = driversToCurvesInOrder.Keys.ToList();

            foreach (IAnimatableDriver driver in drivers)
            {
                // Sorting lets GetCurvesForTimeInMs stop at the first curve that starts after the
                // current time.
                driversToCurvesInOrder[driver] = driversToCurvesInOrder[driver].OrderBy(o => o.GetStartTimeInMS()).ToList();
            }


            if (durationInMS < minimumDurationInMS)
            {
                durationInMS = minimumDurationInMS;
            }

            // Results are applied only after both passes, so every post-processor reads the curves
            // as given rather than another processor's output.
            Dictionary<IAnimatableDriver, List<IMovementCurve>> leaderCurvesToAdd = new Dictionary<IAnimatableDriver, List<IMovementCurve>>();
            Dictionary<IAnimatableDriver, List<IMovementCurve>> followerCurvesToReplace = new Dictionary<IAnimatableDriver, List<IMovementCurve>>();

            foreach (IAnimatableDriver driver in drivers)
            {
                if (driver.GetAnimatable() is EffectorPart)
                {
                    foreach (IMovementPostProcessor postProcessor in (driver.GetAnimatable() as EffectorPart).postProcessorsAsLeader)
                    {
                        IAnimatable follower = postProcessor.Follower;
                        // If the follower has curves, those are rewritten. Otherwise a flat curve
                        // holding the follower's current target stands in for them, and the output
                        // becomes new curves for the follower driver.
                        if (drivers.Contains(follower.GetAnimatableDriver()))
                        {
                            List<IMovementCurve> updatedFollowerCurves = postProcessor.ExcecutePostProcess(driversToCurvesInOrder[follower.GetAnimatableDriver()], driversToCurvesInOrder[driver], null);
                            // Dictionary.Add throws if a follower driver already has an entry, for
                            // example when two leaders share one follower.
                            followerCurvesToReplace.Add(follower.GetAnimatableDriver(), updatedFollowerCurves);
                        }
                        else
                        {
                            IMovementCurve referenceFollower = GenerateOtherSideOfLeaderFollowerCurveForReferenceCurves(follower.GetAnimatableDriver(), driversToCurvesInOrder[driver]);
                            List<IMovementCurve> updatedLeaderCurves = postProcessor.ExcecutePostProcess(new List<IMovementCurve>() { referenceFollower }, driversToCurvesInOrder[driver], null);
                            leaderCurvesToAdd.Add(follower.GetAnimatableDriver(), updatedLeaderCurves);
                        }
                    }
                }
            }

            foreach (IAnimatableDriver driver in drivers)
            {
                // Second pass: a follower whose leader had no curves here is processed against a
                // flat curve holding the leader's current target over the follower's time span.
                if (driver.GetAnimatable() is EffectorPart && (driver.GetAnimatable() as EffectorPart).postProcessorAsFollower != null &&
                    !leaderCurvesToAdd.ContainsKey(driver) && !followerCurvesToReplace.ContainsKey(driver))
                {
                    IMovementPostProcessor postProcessor = (driver.GetAnimatable() as EffectorPart).postProcessorAsFollower;
                    IMovementCurve referenceFollower = GenerateOtherSideOfLeaderFollowerCurveForReferenceCurves(postProcessor.Leader.GetAnimatableDriver(), driversToCurvesInOrder[driver]);
                    List<IMovementCurve> updatedFollowerCurve = postProcessor.ExcecutePostProcess(driversToCurvesInOrder[driver], new List<IMovementCurve>() { referenceFollower }, null);
                    followerCurvesToReplace.Add(driver, updatedFollowerCurve);
                }

            }

            foreach (IAnimatableDriver key in leaderCurvesToAdd.Keys)
            {
                driversToCurvesInOrder.Add(key, leaderCurvesToAdd[key]);
                curvesToPlay.AddRange(driversToCurvesInOrder[key]);
            }

            foreach (IAnimatableDriver key in followerCurvesToReplace.Keys)
            {
                // The follower's original curves leave curvesToPlay, so only their post-processed
                // replacements are played and sent to hardware.
                foreach (IMovementCurve curveToRemove in driversToCurvesInOrder[key])
                {
                    if (curvesToPlay.Contains(curveToRemove))
                    {
                        curvesToPlay.Remove(curveToRemove);
                    }
                }

                driversToCurvesInOrder[key] = followerCurvesToReplace[key];
                curvesToPlay.AddRange(driversToCurvesInOrder[key]);
            }

        }

        /// <summary>
        /// Builds a flat curve at generateDriver's current movement target, running from the first
        /// reference curve's start to the latest end. Example: curves at 200–700 and 500–1500 ms
        /// give a flat line from 200 to 1500. An empty list throws at index 0.
        /// </summary>
        private IMovementCurve GenerateOtherSideOfLeaderFollowerCurveForReferenceCurves(IAnimatableDriver generateDriver, List<IMovementCurve> referenceCurves)
        {
            long startTimeInMS = referenceCurves[0].GetStartTimeInMS();
            long endTimeInMS = startTimeInMS;
            foreach (IMovementCurve curve in referenceCurves)
            {
                if (curve.GetStartTimeInMS() + curve.GetDurrationInMS() > endTimeInMS)
                {
                    endTimeInMS = curve.GetStartTimeInMS() + curve.GetDurrationInMS();
                }
            }

            // Any other target type throws out of the sequence constructor.
            if (!(generateDriver.GetCurrentTarget() is MovementDriverTarget))
            {
                Debug.LogError("Can only post process movement targets for now. TODO if needed down the road");
                throw new NotImplementedException("Can only post process movement targets for now. TODO if needed down the road");
            }

            float targetMovement = (generateDriver.GetCurrentTarget() as MovementDriverTarget).targetMovement;

            BezierCurve referenceCurve = new BezierCurve(new Point(startTimeInMS, targetMovement), new Point(endTimeInMS, targetMovement));
            return new CurvedDriverMovementCurve(generateDriver, referenceCurve, generateDriver.GetHardwareEffectors(false));
        }


        /// <summary>
        /// Collects the distinct controllers behind all hardware effectors; effectors that have no
        /// controller are skipped.
        /// </summary>
        private HashSet<SerialController> GetAllSerialControllersForMovement()
        {
            HashSet<SerialController> toReturn = new HashSet<SerialController>();

            foreach (IMovementCurve curve in curvesToPlay)
            {
                foreach (IHardwareEffector hardwareEffector in curve.GetHardwareEffectors())
                {
                    SerialController controller = SerialCommsManager.Instance.GetControllerForHardwareEffector(hardwareEffector);

                    if (controller != null)
                    {
                        toReturn.Add(controller);
                    }
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Every request is queued between BeginModifyCurveSet and EndModifyCurveSet on each
        /// affected controller.
        /// </summary>
        public void Start(MovementManager movementManager)
        {
            this.movementManager = movementManager;
            HashSet<SerialController> serialControllers = GetAllSerialControllersForMovement();
            foreach (SerialController controller in serialControllers)
            {
                controller.BeginModifyCurveSet();
            }

            foreach (IMovementCurve curve in curvesToPlay)
            {
                curve.TryEnqueueHardwareRequests();

                // The duration is recomputed because MergeWithDanglingCurves may have added curves
                // without updating it.
                if (durationInMS < curve.GetStartTimeInMS() + curve.GetDurrationInMS())
                {
                    durationInMS = curve.GetStartTimeInMS() + curve.GetDurrationInMS();
                }
            }

            foreach (SerialController controller in serialControllers)
            {
                controller.EndModifyCurveSet();
            }

            // The start time is stamped after queuing, so queuing time does not count as playback
            // time.
            startSerialTime = SerialTime.Now;

            Update();
        }

        public void Stop()
        {
            // Only a sequence that reached its end calls FinishForView on each driver's last
            // curve; an interrupted sequence is left as it was.
            if (IsComplete())
            {
                foreach (IAnimatableDriver driver in driversToCurvesInOrder.Keys)
                {
                    if (driversToCurvesInOrder[driver].Count > 0)
                    {
                        driversToCurvesInOrder[driver][driversToCurvesInOrder[driver].Count - 1].FinishForView();

                    }
                }
            }
                        
            // This clears the manager's reference even when Stop comes from Update, so a finished
            // sequence is no longer ticked.
            movementManager.inProgressSequence = null;

            if (onComplete != null)
            {
                onComplete(currentTimeInMS >= durationInMS);
            }
        }

        public void Update()
        {
            // Elapsed time is clamped to the duration, so the last frame evaluates the curves
            // exactly at the end.
            currentTimeInMS = SerialTime.Now - startSerialTime;

            if(currentTimeInMS >= durationInMS)
            {
                currentTimeInMS = durationInMS;
            }

            List<IMovementCurve> activeCurves = GetCurvesForTimeInMs(currentTimeInMS);

            foreach (IMovementCurve activeCurve in activeCurves)
            {
                activeCurve.EvaluateForView(currentTimeInMS);
            }

            if (onUpdate != null)
            {
                onUpdate(currentTimeInMS);
            }

            // Views and onUpdate see the clamped final time before onComplete runs.
            if (IsComplete())
            {
                Stop();
            }
        }

        /// <summary>
        /// For each driver, returns the last curve that starts at or before timeInMs, falling back
        /// to the first curve before playback reaches it. Example: with starts at 0, 1000 and 2000,
        /// time 1500 picks the 1000 curve.
        /// </summary>
        private List<IMovementCurve> GetCurvesForTimeInMs(float timeInMs)
        {
            List<IMovementCurve> curvesUsingTimeInMs = new List<IMovementCurve>();

            foreach (IAnimatableDriver driver in driversToCurvesInOrder.Keys)
            {
                if (driversToCurvesInOrder[driver].Count > 0)
                {
                    IMovementCurve curveToUse = null;
                    foreach (IMovementCurve curve in driversToCurvesInOrder[driver])
                    {
                        if (curveToUse == null)
                        {
                            curveToUse = curve;
                            continue;
                        }

                        if (curve.GetStartTimeInMS() > timeInMs)
                        {
                            break;
                        }

                        curveToUse = curve;
                    }

                    curvesUsingTimeInMs.Add(curveToUse);
                }
            }

            return curvesUsingTimeInMs;
        }

        /// <summary>
        /// A zero duration counts as complete immediately after Start.
        /// </summary>
        public bool IsComplete()
        {
            return currentTimeInMS >= durationInMS;
        }

        public long GetDurration()
        {
            return durationInMS;
        }

        /// <summary>
        /// Returns every curve that has not finished, trimmed to span the current time through the
        /// sequence end; finished curves are dropped.
        /// </summary>
        public List<IMovementCurve> TrimForMerge()
        {
            List<IMovementCurve> toReturn = new List<IMovementCurve>();
            foreach (IMovementCurve curve in curvesToPlay)
            {
                if (currentTimeInMS < curve.GetStartTimeInMS() + curve.GetDurrationInMS())
                {
                    curve.Trim(currentTimeInMS, durationInMS, true);
                    toReturn.Add(curve);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// A dangling curve is added only if this sequence has no curve for the same driver. The
        /// duration is not updated here; Start recomputes it.
        /// </summary>
        public void MergeWithDanglingCurves(List<IMovementCurve> danglingCurves)
        {
            foreach (IMovementCurve danglingCurve in danglingCurves)
            {
                bool shouldAdd = true;
                foreach (IMovementCurve curveInSequence in curvesToPlay)
                {
                    if (curveInSequence.GetAnimatableDriver() == danglingCurve.GetAnimatableDriver())
                    {
                        shouldAdd = false;
                        break;
                    }
                }

                if (shouldAdd)
                {
                    curvesToPlay.Add(danglingCurve);
                    if (!driversToCurvesInOrder.ContainsKey(danglingCurve.GetAnimatableDriver()))
                    {
                        driversToCurvesInOrder.Add(danglingCurve.GetAnimatableDriver(), new List<IMovementCurve>());
                    }
                    driversToCurvesInOrder[danglingCurve.GetAnimatableDriver()].Add(danglingCurve);
                }
            }
        }

        /// <summary>
        /// Each incoming curve is cloned and shifted by the current playback time, so a curve at 0
        /// ms starts now. On a driver that already has curves, the curve is kept only if it starts
        /// at or after that driver's last curve ends; otherwise it is dropped.
        /// </summary>
        public void MergeWithMovementSequence(MovementSequence otherSequence)
        {
            List<IMovementCurve> curvesToAdd = new List<IMovementCurve>();
            List<IMovementCurve> secondPassCurvesToAdd = new List<IMovementCurve>();

            foreach (IMovementCurve curveToAdd in otherSequence.curvesToPlay)
            {
                IMovementCurve cloneForCurveToAdd = curveToAdd.Clone();
                // The unshifted clones are the ones sent to hardware below, while the shifted
                // clones drive the view on this sequence's timeline.
                IMovementCurve cloneForSecondPass = curveToAdd.Clone();
                cloneForCurveToAdd.OffsetStartTimeInMS(currentTimeInMS);

                if (driversToCurvesInOrder.ContainsKey(curveToAdd.GetAnimatableDriver()) && driversToCurvesInOrder[curveToAdd.GetAnimatableDriver()].Count > 0)
                {
                    // Last() is the latest-starting curve because the per-driver lists are kept
                    // sorted.
                    if (cloneForCurveToAdd.GetStartTimeInMS() >= driversToCurvesInOrder[curveToAdd.GetAnimatableDriver()].Last().GetStartTimeInMS() + driversToCurvesInOrder[curveToAdd.GetAnimatableDriver()].Last().GetDurrationInMS())
                    {
                        curvesToAdd.Add(cloneForCurveToAdd);
                        secondPassCurvesToAdd.Add(cloneForSecondPass);
                    }
                    else
                    {
                        Debug.LogWarning("Dropped curve from merge, cannot add to existing sequence. Consider merge dangling or replace");
                    }
                }
                else
                {
                    // For drivers with no existing curves the shifted clone is stored directly.
                    curvesToAdd.Add(cloneForCurveToAdd);
                    secondPassCurvesToAdd.Add(cloneForSecondPass);
                }
            }

            foreach (IMovementCurve curveToAdd in curvesToAdd)
            {
                if (!driversToCurvesInOrder.ContainsKey(curveToAdd.GetAnimatableDriver()))
                {
                    driversToCurvesInOrder.Add(curveToAdd.GetAnimatableDriver(), new List<IMovementCurve>());
                }

                driversToCurvesInOrder[curveToAdd.GetAnimatableDriver()].Add(curveToAdd);
                curvesToPlay.Add(curveToAdd);

                // The duration grows to cover the appended curves, so IsComplete does not end the
                // sequence too early.
                if (durationInMS < curveToAdd.GetStartTimeInMS() + curveToAdd.GetDurrationInMS())
                {
                    durationInMS = curveToAdd.GetStartTimeInMS() + curveToAdd.GetDurrationInMS();
                }
            }

            List<IAnimatableDriver> drivers = driversToCurvesInOrder.Keys.ToList();

            // This re-sort keeps the start-time order that GetCurvesForTimeInMs relies on.
            foreach (IAnimatableDriver driver in drivers)
            {
                driversToCurvesInOrder[driver] = driversToCurvesInOrder[driver].OrderBy(o => o.GetStartTimeInMS()).ToList();
            }


            // Controllers are gathered from every curve, including those already playing, but only
            // the new unshifted clones are queued.
            HashSet<SerialController> serialControllers = GetAllSerialControllersForMovement();
            foreach (SerialController controller in serialControllers)
            {
                controller.BeginModifyCurveSet();
            }
            foreach (IMovementCurve curveToAdd in secondPassCurvesToAdd)
            {
                curveToAdd.TryEnqueueHardwareRequests();
            }
            foreach (SerialController controller in serialControllers)
            {
                controller.EndModifyCurveSet();
            }

            // The other sequence is never started or stopped, so its callbacks are chained onto
            // this one.
            if (otherSequence.onUpdate != null)
            {
                onUpdate += otherSequence.onUpdate;
            }
            if (otherSequence.onComplete != null)
            {
                onComplete += otherSequence.onComplete;
            }
        }
    }
}
