/*
 * Defines a part whose animatable dimensions are an ordered list of target poses, one dimension
 * per pose. Its driver keeps one movement value per pose in the same order. So every method that
 * changes the list first snapshots the current values keyed by pose, then hands the snapshot to
 * UpdateCurrentTargetDimensions to realign them. Adding, deleting and reordering also keep each
 * animation clip's dimensional track and each control scheme's dimensional map in step by index.
 * The add and delete paths record what they changed in a PoseMixerPosesChangedCommandState, and
 * RestoreTargetPoses puts poses back at recorded indexes.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using JalveVio.Bottango.Articulation;

public class PoseMixer : Part, IAnimatable, IDimensionalAnimatable
{
    /// <summary>
    /// Not serialized, so a mixer restored from JSON has no driver until InitAsRestored creates
    /// one.
    /// </summary>
    [JsonIgnore]
    PoseMixerAnimatableDriver animatableDriver;

    public List<TargetPose> targetPoses;

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<PoseMixerView>();

        if (Name == string.Empty)
        {
            Name = "Pose Mixer";
        }

        base.AttachView(instantiatedView, arguments);
    }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);

        Color = new Color(0.9137255f, 0.8117647f, 0.1254902f);
        Size = Vector3.one;
        targetPoses = new List<TargetPose>();
        animatableDriver = new PoseMixerAnimatableDriver(this);
    }

    public override void InitAsRestored()
    {
        base.InitAsRestored();
        if (animatableDriver == null)
        {
            animatableDriver = new PoseMixerAnimatableDriver(this);
        }
    }

    public override bool CanBeParent()
    {
        return false;
    }

    public override Part CreateDuplicate()
    {
        var pose = new PoseMixer();

        return pose;
    }

    /// <summary>
    /// The clone starts with an empty pose list; it neither shares nor copies this mixer's poses.
    /// </summary>
    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);

        var pose = clone as PoseMixer;

        pose.targetPoses = new List<TargetPose>();
    }

    /// <summary>
    /// Takes a snapshot, then changes the list. For poses [A, B] with movements [0.3, 0.7], adding
    /// C gives [A, B, C] with [0.3, 0.7, 0]. If the pose is already present nothing changes, but
    /// the command state still receives empty dictionaries, replacing what it held.
    /// </summary>
    public void AddTargetPose(TargetPose pose, PoseMixerPosesChangedCommandState csToModify)
    {
        var addedInternalTracks = new Dictionary<MovementAnimationTrack, int>();
        var addedSubmapsToParentDimensional = new Dictionary<ControlMap_Movement, ControlMap_DimensionalMovement>();
        var addedSubmapsToIndex = new Dictionary<ControlMap_Movement, int>();

        if (!targetPoses.Contains(pose))
        {
            var targetDriver = animatableDriver.GetCurrentTarget();
            var startingMappings = new Dictionary<TargetPose, IAnimatableDriverTarget>();
            // Reads movements by list index, so the driver target must have at least as many
            // movements as there are poses.
            for (int i = 0; i < targetPoses.Count; i++)
            {
                startingMappings.Add(targetPoses[i],
                    (targetDriver as DimensionalMovementDriverTarget).targetMovements[i]);
            }

            targetPoses.Add(pose);


            foreach (var animationClip in AnimationManager.Instance.animationClips)
            {
                var existingTrack = animationClip.GetAnimationTrackForAnimatable(this);

                if (existingTrack != null && existingTrack is DimensionalAnimationTrack)
                {
                    var track = (existingTrack as DimensionalAnimationTrack).AddNewDimensionalTrack();
                    // The new sub-track is recorded at the new pose's index, which is the last
                    // one.
                    addedInternalTracks.Add(track, targetPoses.Count - 1);
                }

            }

            foreach (var scheme in ControlSchemeManager.Instance.controlSchemes)
            {
                var existingMap = scheme.GetControlMapForAnimatable(this) as ControlMap_DimensionalMovement;

                if (existingMap != null)
                {
                    // Read before AddDimension, so it is the index the new submap lands at.
                    int index = existingMap.subMaps.Count;

                    var subMap = existingMap.AddDimension();
                    addedSubmapsToParentDimensional.Add(subMap, existingMap);
                    addedSubmapsToIndex.Add(subMap, index);
                }

            }

            // Must run after targetPoses has changed, so the rebuilt target follows the new order.
            animatableDriver.UpdateCurrentTargetDimensions(startingMappings);

        }

        csToModify.addedInternalTracks = addedInternalTracks;
        csToModify.addedSubmapsToParentDimensional = addedSubmapsToParentDimensional;
        csToModify.addedSubmapsToIndex = addedSubmapsToIndex;
    }

    /// <summary>
    /// Touches only the pose list and the driver target; tracks and maps are left as they are. Each
    /// pose goes to its recorded index, or to the end if that index is past the current count. For
    /// example, [A, C] with {B: 1} becomes [A, B, C], and {D: 5} appends D. Poses already present
    /// are skipped.
    /// </summary>
    public void RestoreTargetPoses(Dictionary<TargetPose, int> posesToRestore)
    {
        var targetDriver = animatableDriver.GetCurrentTarget();
        var startingMappings = new Dictionary<TargetPose, IAnimatableDriverTarget>();
        for (int i = 0; i < targetPoses.Count; i++)
        {
            startingMappings.Add(targetPoses[i],
                (targetDriver as DimensionalMovementDriverTarget).targetMovements[i]);
        }


        foreach (var pose in posesToRestore.Keys)
        {
            if (!targetPoses.Contains(pose))
            {
                int desiredIndex = posesToRestore[pose];
                if (desiredIndex >= targetPoses.Count)
                {
                    targetPoses.Add(pose);
                }
                else
                {
                    targetPoses.Insert(desiredIndex, pose);
                }
            }
        }
        animatableDriver.UpdateCurrentTargetDimensions(startingMappings);
    }

    /// <summary>
    /// Deleted poses are left out of the snapshot, so their movements are dropped when the target
    /// is rebuilt.
    /// </summary>
    public void DeletePoses(List<TargetPose> posesToDelete, bool deleteSubtracksAndSubmaps, PoseMixerPosesChangedCommandState csToModify)
    {
        var targetDriver = animatableDriver.GetCurrentTarget();
        var startingMappings = new Dictionary<TargetPose, IAnimatableDriverTarget>();
        for (int i = 0; i < targetPoses.Count; i++)
        {
            if (!posesToDelete.Contains(targetPoses[i]))
            {
                startingMappings.Add(targetPoses[i],
                                (targetDriver as DimensionalMovementDriverTarget).targetMovements[i]);
            }

           
        }

        foreach (var toDelete in posesToDelete)
        {
            if (targetPoses.Contains(toDelete))
            {
                // Read against the list as it stands after earlier deletions. Deleting A and B
                // from [A, B, C] uses index 0 both times, and tracks and maps shift the same way.
                int deletingIndex = targetPoses.IndexOf(toDelete);
                targetPoses.Remove(toDelete);

                // With false, only the list and the driver target change; clips and control maps
                // keep their dimensions.
                if (deleteSubtracksAndSubmaps)
                {


                    var removedInternalTracks = csToModify.removedInternalTracks;


                    foreach (var animationClip in AnimationManager.Instance.animationClips)
                    {
                        var existingTrack = animationClip.GetAnimationTrackForAnimatable(this);

                        if (existingTrack != null && existingTrack is DimensionalAnimationTrack)
                        {
                            var track = (existingTrack as DimensionalAnimationTrack).DeleteDimensionTrack(deletingIndex);
                            removedInternalTracks.Add(track, deletingIndex);
                        }

                    }
                    // The records go into the command state's own dictionaries, so with several
                    // poses deleted it holds every pose's tracks and, below, submaps.
                    csToModify.removedInternalTracks = removedInternalTracks;



                    var removedSubmapsToIndex = csToModify.removedSubmapsToIndex;
                    var removedSubmapsToParentDimensional = csToModify.removedSubmapsToParentDimensional;


                    foreach (var scheme in ControlSchemeManager.Instance.controlSchemes)
                    {
                        var existingMap = scheme.GetControlMapForAnimatable(this) as ControlMap_DimensionalMovement;

                        if (existingMap != null)
                        {

                            var submap = existingMap.RemoveDimension(deletingIndex);
                            removedSubmapsToIndex.Add(submap, deletingIndex);
                            removedSubmapsToParentDimensional.Add(submap, existingMap);
                        }

                    }
                    csToModify.removedSubmapsToParentDimensional = removedSubmapsToParentDimensional;
                    csToModify.removedSubmapsToIndex = removedSubmapsToIndex;
                }
            }
        }
        animatableDriver.UpdateCurrentTargetDimensions(startingMappings);
    }

    /// <summary>
    /// Remove then Insert moves the pose rather than swapping it in the list: [A, B, C] with A
    /// moved to 2 becomes [B, C, A]. Tracks and maps receive the same old and new indexes.
    /// </summary>
    public void ChangeTargetPoseIndex(TargetPose targetPose, int newIndex)
    {
        int oldIndex = targetPoses.IndexOf(targetPose);

        var targetDriver = animatableDriver.GetCurrentTarget();
        var startingMappings = new Dictionary<TargetPose, IAnimatableDriverTarget>();
        for (int i = 0; i < targetPoses.Count; i++)
        {
            startingMappings.Add(targetPoses[i],
                (targetDriver as DimensionalMovementDriverTarget).targetMovements[i]);
        }
        targetPoses.Remove(targetPose);
        targetPoses.Insert(newIndex, targetPose);


        foreach (var animationClip in AnimationManager.Instance.animationClips)
        {
            var existingTrack = animationClip.GetAnimationTrackForAnimatable(this);

            if (existingTrack != null && existingTrack is DimensionalAnimationTrack)
            {
                (existingTrack as DimensionalAnimationTrack).SwapInternalTrackIndex(oldIndex, newIndex);
            }
        }

        foreach (var scheme in ControlSchemeManager.Instance.controlSchemes)
        {
            var existingMap = scheme.GetControlMapForAnimatable(this) as ControlMap_DimensionalMovement;

            if (existingMap != null)
            {
                existingMap.SwapDimension(oldIndex, newIndex);
            }
        }
        animatableDriver.UpdateCurrentTargetDimensions(startingMappings);
    }

    /// <summary>
    /// Starts from the jog-to-home parameters for this mixer, adds the given target and sends the
    /// jog through Jogger.
    /// </summary>
    public void InitializePose(DimensionalMovementDriverTarget driverTarget, bool curved, bool instant)
    {
        var jogParams = PartDepot.Instance.GetJogToHomeParams(new List<IAnimatable> { this });

        jogParams.targets.Add(driverTarget);
        jogParams.curved = curved;
        jogParams.instant = instant;
        Jogger.SendJog(jogParams);
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    /// <summary>
    /// Builds the union of the animatables in every pose's current pose, each listed once, in
    /// first-seen order.
    /// </summary>
    public List<IAnimatable> GetAllAnimatables()
    {
        List<IAnimatable> allAnimatables = new List<IAnimatable>();
        foreach (var targetPose in targetPoses)
        {
            foreach (var animatable in targetPose.GetCurrentPose(false))
            {
                if (!allAnimatables.Contains(animatable.Key))
                {
                    allAnimatables.Add(animatable.Key);
                }
            }
        }
        return allAnimatables;
    }

    /// <summary>
    /// The track is created with one dimension per pose.
    /// </summary>
    public BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        var dimensionalTrack = new DimensionalAnimationTrack(this, parentClip, targetPoses.Count, false);
        return dimensionalTrack;
    }

    public ILiveControlMap CreateNewControlMap()
    {
        var dimensionalMap = new ControlMap_DimensionalMovement();

        (dimensionalMap as ILiveControlMap).InitAsNew(this);
        return dimensionalMap;
    }

    public int GetNumberOfTotalDimensions()
    {
        return targetPoses.Count;
    }

    public int GetNumberOfAnimatableDimensions()
    {
        return targetPoses.Count;
    }

    public List<int> GetAnimatableDimensionIndexes()
    {
        List<int> outList = new List<int>();
        for (int i = 0; i < targetPoses.Count; i++)
        {
            outList.Add(i);
        }
        return outList;
    }

    /// <summary>
    /// The dimension index is the pose's list index; an index outside the list throws from the List
    /// indexer.
    /// </summary>
    public string GetDimensionDescription(int dimension)
    {
        return targetPoses[dimension].Name;
    }

    /// <summary>
    /// Removes poses that are no longer among the project's parts, logging a warning for each one.
    /// For each removed pose it deletes that index from every given clip's track for this mixer.
    /// The index is looked up again at removal time because earlier removals shift the list.
    /// Returns true when anything was removed.
    /// </summary>
    public override bool Sanitize(List<Part> allProjectParts, List<BotAnimationClip> projectAnimationClips)
    {
        var toRemove = new Dictionary<TargetPose, int>();
        foreach (var pose in targetPoses)
        {
            if (!allProjectParts.Contains(pose))
            {
                LogManager.Instance.LogWarning($"Sanitize pose mixer {Name}");
                toRemove.Add(pose, targetPoses.IndexOf(pose));
            }
        }

        foreach (var removing in toRemove.Keys)
        {
            int removingIndex = targetPoses.IndexOf(removing);
            targetPoses.Remove(removing);

            foreach (var animationClip in projectAnimationClips)
            {
                var existingTrack = animationClip.GetAnimationTrackForAnimatable(this);

                if (existingTrack != null)
                {
                    (existingTrack as DimensionalAnimationTrack).DeleteDimensionTrack(removingIndex);
                }

            }
        }

        return toRemove.Count > 0;
    }


}
