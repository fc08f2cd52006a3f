/*
 * Undo state for deleting parts. It holds the deleted part holders plus the relations other
 * objects had to them: motor joint links, controller associations, animation tracks, physics chain
 * nodes, IK chain ends, pose, pose-blend and pose-mixer entries, movement submaps and tracks,
 * control scheme registrations and post-processors. Apply deletes the holders again through
 * PartDepot. Revert respawns them and reattaches each recorded relation, using the stored indices
 * to put items back at their former positions. Every collection comes in through the constructor,
 * and each one Revert loops over must be non-null.
 */
using System.Collections.Generic;
using UnityEngine;
using CalveVan;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango;

public class PartsDeletedCommandState : PartCommandState
{
    public List<PartHolder> deletedParts;
    /// <summary>
    /// Maps each removed motor-joint link to the index Revert passes to its motor's AddJointLink.
    /// </summary>
    public Dictionary<MotorJointLink, int> deletedLinks;
    public Dictionary<EffectorPart, SerialController> deletedControllerAssociations;
    /// <summary>
    /// Tracks whose animatable was cleared, each with the animatable to put back.
    /// </summary>
    public Dictionary<BotAnimationTrack, IAnimatable> nulledAnimationTracks;
    private Dictionary<PhysicsChain, List<PhysicsChainNode>> deletedPhysicsChainNodes;
    private Dictionary<IKChain, List<Part>> deletedIKChainReferences;

    private Dictionary<TargetPose, List<IAnimatableDriverTarget>> deletedPoseAnimatables;
    /// <summary>
    /// For each live control map, the scheme it was registered with and its position there.
    /// </summary>
    private Dictionary<ILiveControlMap, (ControlScheme controlScheme, int index)> deletedControlSchemes;
    private Dictionary<PoseBlend, List<(PoseBlend.PoseBlendWeightPoint weightPoint, int index)>> deletedBlendTargets;
    private Dictionary<PoseMixer, Dictionary<TargetPose, int>> deletedPoseMixerTargets;

    /// <summary>
    /// Used through the keys of removedSubmapsToParentDimensional, so each key there needs an entry
    /// here or the lookup in Revert throws KeyNotFoundException.
    /// </summary>
    public Dictionary<ControlMap_Movement, int> removedSubmapsToIndex;
    public Dictionary<ControlMap_Movement, ControlMap_DimensionalMovement> removedSubmapsToParentDimensional;
    private Dictionary<MovementAnimationTrack, int> removedInternalTracks;

    private List<IMovementPostProcessor> deletedPostProcessors;

    public override bool IsEquivilent()
    {
        return deletedParts.Count == 0;
    }

    public override string GetName()
    {
        // One part, or none, gives the singular name.
        if (deletedParts.Count <= 1)
            return "Part Deleted";
        return "Parts Deleted";
    }

    public override void Apply()
    {
        PartDepot.Instance.DeleteParts(deletedParts, false);
    }

    public override void Revert()
    {
        // Controller associations and post-processor links are restored before PartSpawner
        // respawns the parts.
        foreach (var kvp in deletedControllerAssociations)
        {
            SerialCommsManager.Instance.GetMetaDataForController(kvp.Value).AddEffector(kvp.Key);
        }

        // Follower and Leader are each cast to EffectorPart and must be one, since a failed
        // as-cast gives null.
        foreach (var pp in deletedPostProcessors)
        {
            (pp.Follower as EffectorPart).SetPostProcessorAsFollower(pp);
            (pp.Leader as EffectorPart).AddPostProcessorAsLeader(pp);
        }

        PartSpawner.Instance.Restore(deletedParts);

        foreach (var link in deletedLinks.Keys)
        {
            // Each link is hooked back onto its joint and reinserted into its motor at the
            // recorded index.
            link.articulationJoint.motorLink = link;
            link.motor.AddJointLink(link, deletedLinks[link]);
        }

        foreach (var track in nulledAnimationTracks.Keys)
        {
            track.animatable = nulledAnimationTracks[track];
            track.cachedAnimatableName = "";
        }

        foreach (var physicsChain in deletedPhysicsChainNodes.Keys)
        {
            // Nodes are restored through SimulationManager; the chain key itself serves only for
            // the lookup.
            SimulationManager.Instance.RestoreNodes(deletedPhysicsChainNodes[physicsChain]);
        }

        foreach (var ikChain in deletedIKChainReferences.Keys)
        {
            // Joints become the chain's root and structures become its tip; other part types are
            // skipped, and if a list holds two joints the later one wins.
            foreach (var part in deletedIKChainReferences[ikChain])
            {
                if (part is ArticulationJoint)
                {
                    ikChain.rootJoint = part as ArticulationJoint;
                }
                else if (part is Structure)
                {
                    ikChain.TipPoint = part as Structure;
                }
            }

            (ikChain.partView as IKChainView).ResetViewTransformToHomeTransform();
        }

        foreach (var pose in deletedPoseAnimatables.Keys)
        {
            // Targets are rekeyed by the animatable their driver points at; Dictionary.Add throws
            // if two targets share one animatable.
            var dict = new Dictionary<IAnimatable, IAnimatableDriverTarget>();
            foreach (var target in deletedPoseAnimatables[pose])
            {
                dict.Add(target.GetAnimatableDriver().GetAnimatable(), target);
            }

            pose.RestoreAnimatables(dict);
        }

        foreach (var poseBlend in deletedBlendTargets.Keys)
        {
            var dict = new Dictionary<PoseBlend.PoseBlendWeightPoint, int>();
            for (int i = 0; i < deletedBlendTargets[poseBlend].Count; i++)
            {
                // Flattens the (weight point, index) pairs into the map RestoreTargetPoses takes;
                // a repeated weight point would throw on Add.
                dict.Add(deletedBlendTargets[poseBlend][i].weightPoint, deletedBlendTargets[poseBlend][i].index);
            }

            poseBlend.RestoreTargetPoses(dict);

            // One added event is raised per weight point, carrying its stored index.
            foreach (var weightPoint in dict.Keys)
            {
                EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseAdded(poseBlend, weightPoint, dict[weightPoint]));
            }
        }

        foreach (var poseMixer in deletedPoseMixerTargets.Keys)
        {
            poseMixer.RestoreTargetPoses(deletedPoseMixerTargets[poseMixer]);
            foreach (var targetPose in deletedPoseMixerTargets[poseMixer].Keys)
            {
                // The event index is read from the mixer's list after the restore, not from the
                // stored index, so it gives the position the pose actually holds.
                EventsManager.Instance.SendEvent(new UIEvent_PoseMixerTargetPoseAdded(poseMixer, targetPose, poseMixer.targetPoses.IndexOf(targetPose)));
            }
        }

        foreach (var submap in removedSubmapsToParentDimensional.Keys)
        {
            // Each submap goes back into its parent dimensional map at its recorded index.
            removedSubmapsToParentDimensional[submap].RestoreDimension(submap, removedSubmapsToIndex[submap]);
        }

        foreach (var track in removedInternalTracks.Keys)
        {
            // Each internal track is reinserted into its own parent dimensional track at the
            // stored position.
            track.parentDimensionalTrack.InsertDimensionTrack(track, removedInternalTracks[track]);
        }

        foreach (var controlMap in deletedControlSchemes.Keys)
        {
            // Control maps are registered again last, each with its scheme and index.
            deletedControlSchemes[controlMap].controlScheme.RegisterControlMap(controlMap, deletedControlSchemes[controlMap].index);
        }
    }

    public PartsDeletedCommandState(List<PartHolder> deletedParts, Dictionary<MotorJointLink, int> deletedLinks, Dictionary<EffectorPart, SerialController> deletedControllerAssociations, Dictionary<BotAnimationTrack, IAnimatable> nulledAnimationTracks, Dictionary<PhysicsChain, List<PhysicsChainNode>> deletedPhysicsChainNodes, Dictionary<IKChain, List<Part>> deletedIKChainReferences, Dictionary<TargetPose, List<IAnimatableDriverTarget>> deletedPoseAnimatables, Dictionary<PoseBlend, List<(PoseBlend.PoseBlendWeightPoint weightPoint, int index)>> deletedBlendTargets, Dictionary<ILiveControlMap, (ControlScheme controlScheme, int index)> deletedControlSchemes, Dictionary<PoseMixer, Dictionary<TargetPose, int>> deletedPoseMixerTargets, Dictionary<MovementAnimationTrack, int> removedInternalTracks, Dictionary<ControlMap_Movement, int> removedSubmapsToIndex, Dictionary<ControlMap_Movement, ControlMap_DimensionalMovement> removedSubmapsToParentDimensional, List<IMovementPostProcessor> deletedPostProcessors)
    {
        this.deletedParts = deletedParts;
        this.deletedLinks = deletedLinks;
        this.deletedControllerAssociations = deletedControllerAssociations;
        this.nulledAnimationTracks = nulledAnimationTracks;
        this.deletedPhysicsChainNodes = deletedPhysicsChainNodes;
        this.deletedIKChainReferences = deletedIKChainReferences;
        this.deletedPoseAnimatables = deletedPoseAnimatables;
        this.deletedBlendTargets = deletedBlendTargets;
        this.deletedControlSchemes = deletedControlSchemes;
        this.deletedPoseMixerTargets = deletedPoseMixerTargets;
        this.removedInternalTracks = removedInternalTracks;
        this.removedSubmapsToIndex = removedSubmapsToIndex;
        this.removedSubmapsToParentDimensional = removedSubmapsToParentDimensional;
        this.deletedPostProcessors = deletedPostProcessors;
    }
}
