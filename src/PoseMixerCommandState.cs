/*
 * Undoable edits to a pose mixer's list of target poses: a shared base class and two concrete
 * records. The base holds the mixer reference and gives fixed answers for save state and domain,
 * and each subclass writes Apply and Revert as mirror images of each other. The poses-changed
 * record keeps paired added/removed dictionaries for poses, internal dimension tracks and submaps,
 * each mapped to an int position, so the same data drives both directions. Both directions end
 * with UI events and then re-initialise the mixer pose from the driver's current target.
 */
using JalveVio.Bottango.UI;
using JalveVio.Bottango;
using System;
using System.Collections.Generic;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Every subclass must set poseMixer before Apply or Revert runs; each concrete constructor here
/// does that.
/// </summary>
public abstract class PoseMixerCommandState : ICommandState
{
    public PoseMixer poseMixer;

    public abstract void Apply();

    public bool EffectsSaveState()
    {
        return true;
    }

    public CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public abstract string GetName();

    /// <summary>
    /// The default is false, so a subclass that does not override this is never treated as a no-op.
    /// </summary>
    public virtual bool IsEquivilent()
    {
        return false;
    }

    public abstract void Revert();
}

public class PoseMixerPosesChangedCommandState : PoseMixerCommandState
{
    /// <summary>
    /// Each pose maps to an int; RestoreTargetPoses receives the whole dictionary, while deletion
    /// and the removal events use only the keys.
    /// </summary>
    public Dictionary<TargetPose, int> addedPoses;
    public Dictionary<TargetPose, int> removedPoses;

    /// <summary>
    /// The int is the dimension-track position passed to DeleteDimensionTrack or
    /// InsertDimensionTrack on the track's parentDimensionalTrack.
    /// </summary>
    public Dictionary<MovementAnimationTrack, int> addedInternalTracks;
    public Dictionary<MovementAnimationTrack, int> removedInternalTracks;

    /// <summary>
    /// Every key here must also appear in the matching ToParentDimensional dictionary. Apply and
    /// Revert loop over the parent dictionary and look up the index here, so a missing key throws
    /// KeyNotFoundException.
    /// </summary>
    public Dictionary<ControlMap_Movement, int> addedSubmapsToIndex;
    public Dictionary<ControlMap_Movement, int> removedSubmapsToIndex;

    public Dictionary<ControlMap_Movement, ControlMap_DimensionalMovement> addedSubmapsToParentDimensional;
    public Dictionary<ControlMap_Movement, ControlMap_DimensionalMovement> removedSubmapsToParentDimensional;
    public PoseMixerPosesChangedCommandState(PoseMixer poseMixer)
    {
        this.poseMixer = poseMixer;
        addedPoses = new Dictionary<TargetPose, int>();
        removedPoses = new Dictionary<TargetPose,int>();

        removedInternalTracks = new Dictionary<MovementAnimationTrack, int>();
        addedInternalTracks = new Dictionary<MovementAnimationTrack, int>();

        addedSubmapsToIndex = new Dictionary<ControlMap_Movement, int>();
        removedSubmapsToIndex = new Dictionary<ControlMap_Movement, int>();

        addedSubmapsToParentDimensional = new Dictionary<ControlMap_Movement, ControlMap_DimensionalMovement>();
        removedSubmapsToParentDimensional = new Dictionary<ControlMap_Movement, ControlMap_DimensionalMovement>();
    }

    public override void Apply()
    {
        // Restoring happens before the events so that IndexOf finds each pose at its restored
        // position. A pose that is not in targetPoses would be reported with index -1.
        poseMixer.RestoreTargetPoses(addedPoses);
        foreach (var item in addedPoses.Keys)
        {
            EventsManager.Instance.SendEvent(new UIEvent_PoseMixerTargetPoseAdded(poseMixer, item, poseMixer.targetPoses.IndexOf(item)));
        }

        // Removed poses are copied into two lists because DeletePoses takes TargetPose items and
        // the selection set takes ISelectable items.
        List<TargetPose> posesToDelete = new List<TargetPose>();
        List<ISelectable> selectablesToDelete = new List<ISelectable>();
        foreach (var item in removedPoses.Keys)
        {
            posesToDelete.Add(item);
            selectablesToDelete.Add(item);
        }
        poseMixer.DeletePoses(posesToDelete, false, null);
        StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectables(selectablesToDelete);
        foreach (var item in removedPoses.Keys)
        {
            EventsManager.Instance.SendEvent(new UIEvent_PoseMixerTargetPoseRemoved(poseMixer, item));
        }

        // Track deletions run before insertions. Revert keeps the same delete-then-insert order
        // with the roles swapped.
        foreach (var track in removedInternalTracks.Keys)
        {
            track.parentDimensionalTrack.DeleteDimensionTrack(removedInternalTracks[track]);
        }

        foreach (var track in addedInternalTracks.Keys)
        {
            track.parentDimensionalTrack.InsertDimensionTrack(track, addedInternalTracks[track]);
        }

        // Submaps are restored before others are removed, and both use the stored index for each
        // map.
        foreach (var map in addedSubmapsToParentDimensional.Keys)
        {
            addedSubmapsToParentDimensional[map].RestoreDimension(map, addedSubmapsToIndex[map]);
        }

        foreach (var map in removedSubmapsToParentDimensional.Keys)
        {
            removedSubmapsToParentDimensional[map].RemoveDimension(removedSubmapsToIndex[map]);
        }

        // After all list changes, the mixer pose is rebuilt from the driver's current target. The
        // target is cast with as, so a target of any other type arrives as null.
        poseMixer.InitializePose(poseMixer.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
    }

    public override string GetName()
    {
        return "Pose Mixer Target Poses Changed";
    }

    public override void Revert()
    {
        // This mirrors Apply: poses recorded as removed come back and poses recorded as added are
        // deleted.
        poseMixer.RestoreTargetPoses(removedPoses);
        foreach (var item in removedPoses.Keys)
        {
            EventsManager.Instance.SendEvent(new UIEvent_PoseMixerTargetPoseAdded(poseMixer, item, poseMixer.targetPoses.IndexOf(item)));
        }

        List<TargetPose> posesToDelete = new List<TargetPose>();
        List<ISelectable> selectablesToDelete = new List<ISelectable>();
        foreach (var item in addedPoses.Keys)
        {
            posesToDelete.Add(item);
            selectablesToDelete.Add(item);
        }
        poseMixer.DeletePoses(posesToDelete, false, null);

        foreach (var track in addedInternalTracks.Keys)
        {
            track.parentDimensionalTrack.DeleteDimensionTrack(addedInternalTracks[track]);
        }

        foreach (var track in removedInternalTracks.Keys)
        {
            track.parentDimensionalTrack.InsertDimensionTrack(track, removedInternalTracks[track]);
        }

        foreach (var map in removedSubmapsToParentDimensional.Keys)
        {
            removedSubmapsToParentDimensional[map].RestoreDimension(map, removedSubmapsToIndex[map]);
        }

        foreach (var map in addedSubmapsToParentDimensional.Keys)
        {
            addedSubmapsToParentDimensional[map].RemoveDimension(addedSubmapsToIndex[map]);
        }

        // Unlike Apply, deregistration here comes after the track and submap changes; the list
        // still holds the added poses collected above.
        StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectables(selectablesToDelete);
        foreach (var item in addedPoses.Keys)
        {
            EventsManager.Instance.SendEvent(new UIEvent_PoseMixerTargetPoseRemoved(poseMixer, item));
        }
        poseMixer.InitializePose(poseMixer.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
    }

    /// <summary>
    /// Only the pose dictionaries are checked, so a change that touched tracks or submaps but no
    /// poses counts as equivalent.
    /// </summary>
    public override bool IsEquivilent()
    {
        return addedPoses.Count == 0 && removedPoses.Count == 0;
    }
}

public class PoseMixerPoseIndexChangedCommandState : PoseMixerCommandState
{
   public TargetPose targetPose;
   public int oldIndex;
   public int newIndex;

    public PoseMixerPoseIndexChangedCommandState(PoseMixer poseMixer, TargetPose targetPose, int oldIndex, int newIndex)
    {
        this.targetPose = targetPose;
        this.oldIndex = oldIndex;
        this.newIndex = newIndex;
        this.poseMixer = poseMixer;
    }

    public override string GetName()
    {
        return "Pose Mixer Target Pose Index Changed";
    }

    public override void Apply()
    {
        // Moves the pose to newIndex, and Revert moves it back to oldIndex. For example, a pose
        // moved from 0 to 2 goes back from 2 to 0.
        poseMixer.ChangeTargetPoseIndex(targetPose, newIndex);
        EventsManager.Instance.SendEvent(new UIEvent_PoseMixerTargetPoseIndexChanged(poseMixer, targetPose));
    }

    public override void Revert()
    {
        poseMixer.ChangeTargetPoseIndex(targetPose, oldIndex);
        EventsManager.Instance.SendEvent(new UIEvent_PoseMixerTargetPoseIndexChanged(poseMixer, targetPose));
    }
}
