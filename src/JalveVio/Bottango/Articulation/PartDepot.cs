/*
 * Keeps the scene's registry of articulation parts and answers hierarchy questions about them from
 * two sources: a registered list of Part objects, and the Unity transform tree under partSpawn
 * where each part's PartView GameObject sits. Parent and child queries walk transforms and turn
 * each GameObject back into a Part through the registry lookup. The duplicate and delete commands
 * first reduce a set of parts to its top-level parts and act on whole hierarchies. They then
 * repair references between parts, such as motor links, IK chains and poses, and register undo
 * states. The jog-to-home builder orders home targets from pose blends down to motors.
 */
using CalveVan;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A single instance is expected in the scene, and Instance locates it lazily.
    /// </summary>
    public class PartDepot : MonoBehaviour
    {
        public static PartDepot Instance
        {
            get
            {
                // The search runs on first access and again whenever the cached reference compares
                // equal to null, which for a Unity object includes after it has been destroyed.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<PartDepot>();
                }
                return _instance;
            }
        }

        private static PartDepot _instance;

        [SerializeField]
        public Transform partSpawn;

        // Core part management
        private List<Part> parts = new List<Part>();

        /// <summary>
        /// A part already present is ignored, so registering the same part twice leaves one entry;
        /// only Clear and DeleteParts take entries out.
        /// </summary>
        public void Register(Part part)
        {
            if(!parts.Contains(part))
            {
                parts.Add(part);
            }
        }

        /// <summary>
        /// Reads the transform tree rather than the registry: only direct children of partSpawn
        /// that carry a PartView count, in sibling order.
        /// </summary>
        public List<Part> GetTopLevelParts()
        {
            List<Part> partsList = new List<Part>();
            for (int i = 0; i < partSpawn.childCount; i++)
            {
                PartView partView = partSpawn.GetChild(i).GetComponent<PartView>();
                if (partView != null)
                {
                    partsList.Add(partView.part);
                }
            }
            return partsList;
        }

        /// <summary>
        /// Linear scan of the registry; a part matches when the GameObject is its view object or
        /// belongs to one of its colliders, so a collider child resolves to the owning part.
        /// Returns null when nothing matches, including for partSpawn itself, which is why
        /// top-level parts report no parent.
        /// </summary>
        public Part GetPart(GameObject gameObject)
        {
            foreach (Part part in parts)
            {
                if (part.partView.gameObject == gameObject)
                {
                    return part;
                }
                if (part.partView.partColliders != null)
                {
                    foreach (Collider collider in part.partView.partColliders)
                    {
                        if (collider.gameObject == gameObject)
                        {
                            return part;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Filters the registry in registration order; subclasses of T are included because the
        /// test is `is`.
        /// </summary>
        public List<T> GetParts<T>() where T : Part
        {
            List<T> tParts = new List<T>();
            foreach (Part part in parts)
            {
                if (part is T)
                {
                    tParts.Add(part as T);
                }
            }
            return tParts;
        }

        /// <summary>
        /// Same filter as GetParts, but the result stays typed as List&lt;Part&gt;.
        /// </summary>
        public List<Part> GetPartsOfTypeAsParts<T>() where T : Part
        {
            List<Part> tParts = new List<Part>();
            foreach (Part part in parts)
            {
                if (part is T)
                {
                    tParts.Add(part);
                }
            }
            return tParts;
        }

        /// <summary>
        /// Destroying each top-level view takes its child views with it, since they sit below it in
        /// the transform tree; Unity's Destroy completes at the end of the frame, while the
        /// registry is replaced at once.
        /// </summary>
        public void Clear()
        {
            foreach (Part part in GetTopLevelParts())
            {
                Destroy(part.partView.gameObject);
            }

            parts = new List<Part>();
        }

        // Relationship methods
        public List<Part> GetAllChildPartsRecursive(Part part)
        {
            // Depth-first: each child part is followed at once by all of its descendants. For Arm
            // with children Hand (which holds Finger) and Elbow, the result is [Hand, Finger,
            // Elbow]. A transform child that doesn't resolve to a part is skipped together with
            // everything under it.
            List<Part> retParts = new List<Part>();
            for (int i = 0; i < part.partView.gameObject.transform.childCount; i++)
            {
                Part childPart = GetPart(part.partView.transform.GetChild(i).gameObject);
                if (childPart != null)
                {
                    retParts.Add(childPart);
                    List<Part> ichildParts = GetAllChildPartsRecursive(childPart);
                    retParts.AddRange(ichildParts);
                }
            }
            return retParts;
        }

        public List<Part> GetAllChildParts(Part part)
        {
            // Direct children only, resolved the same way as in the recursive version.
            List<Part> retParts = new List<Part>();
            for (int i = 0; i < part.partView.gameObject.transform.childCount; i++)
            {
                Part childPart = GetPart(part.partView.transform.GetChild(i).gameObject);
                if (childPart != null)
                {
                    retParts.Add(childPart);
                }
            }
            return retParts;
        }

        /// <summary>
        /// Returns null both when the view has no transform parent and when the parent GameObject
        /// is not a registered part's view or collider, such as partSpawn.
        /// </summary>
        public Part GetPartParent(Part part)
        {
            if (part.partView.transform.parent != null)
            {
                return GetPart(part.partView.transform.parent.gameObject);
            }
            return null;
        }

        public T GetNearestPartParentOfType<T>(Part part) where T : Part
        {
            Part currentPart = part;

            // Climbs one parent at a time and returns the first ancestor of type T. The starting
            // part itself is never tested, and the walk ends with null once GetPartParent runs out
            // of part ancestors.
            do
            {
                Part parentPart = GetPartParent(currentPart);
                if (parentPart != null && parentPart is T)
                {
                    return parentPart as T;
                }
                currentPart = parentPart;

            } while (currentPart != null);

            return null;
        }

        public List<Part> GetAllParentsInDecendingOrderOfPart(Part part)
        {
            List<Part> retParts = new List<Part>();

            Part currentPart = GetPartParent(part);

            while (currentPart != null)
            {
                // Inserting at the front while climbing gives root-first order: for Finger under
                // Hand under Arm, the result is [Arm, Hand]. The part itself is excluded.
                retParts.Insert(0, currentPart);
                currentPart = GetPartParent(currentPart);
            }

            return retParts;
        }

        public List<Part> GetAllParentsInAscendingOrderOfPart(Part part)
        {
            List<Part> imnparts = GetAllParentsInDecendingOrderOfPart(part);
            // Reverses the fresh list from the descending query in place, so the nearest parent
            // comes first.
            imnparts.Reverse();
            return imnparts;
        }

        public int GetPartSiblingIndex(Part part)
        {
            return part.partView.transform.GetSiblingIndex();
        }

        /// <summary>
        /// Returns the parent shared by all top-level parts of the list, or null when those parents
        /// differ. Null also results when every part sits at the top level.
        /// </summary>
        public Part GetSharedParent(List<Part> parts)
        {
            if (parts.Count == 0)
            {
                return null;
            }

            // Reducing to top-level parts first keeps a child listed alongside its own parent from
            // breaking the comparison. For [Arm, Hand] with Hand under Arm, only Arm's parent is
            // compared.
            List<Part> uniqueParts = Instance.GetAllTopLevelPartsFromListOfParts(parts);

            Part discoveredNewParent = Instance.GetPartParent(uniqueParts[0]);

            foreach (Part part in uniqueParts)
            {
                if (Instance.GetPartParent(part) != discoveredNewParent)
                {
                    return null;
                }
            }
            return discoveredNewParent;
        }

        /// <summary>
        /// Keeps only the listed parts that have no listed ancestor.
        /// </summary>
        public List<Part> GetAllTopLevelPartsFromListOfParts(List<Part> parts)
        {
            List<Part> topLevel = new List<Part>();
            List<Part> alreadyProcessed = new List<Part>();

            foreach (Part part in parts)
            {
                // A listed descendant of the current part is marked in alreadyProcessed, so it is
                // skipped when it comes later in the list; if it came earlier it is already in
                // topLevel, and this removes it. For [Hand, Arm] with Hand under Arm, Hand is
                // added first, then Arm's pass removes it and adds Arm, giving [Arm].
                List<Part> children = Instance.GetAllChildPartsRecursive(part);
                foreach (Part child in children)
                {
                    if (topLevel.Contains(child))
                    {
                        topLevel.Remove(child);
                    }
                    if (parts.Contains(child) && !alreadyProcessed.Contains(child))
                    {
                        alreadyProcessed.Add(child);
                    }
                }
                if (!alreadyProcessed.Contains(part))
                {
                    topLevel.Add(part);
                }
            }
            return topLevel;
        }

        // Command methods
        private List<Part> GetAllSelectedParts()
        {
            List<Part> retParts = new List<Part>();
            // Uses an `as` cast, so a selected item that isn't a Part becomes a null entry.
            foreach (ISelectable selectable in StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection)
            {
                retParts.Add(selectable as Part);
            }
            return retParts;
        }

        public List<Part> GetAllParts()
        {
            // Returns a copy, so callers can change the returned list without touching the
            // registry.
            List<Part> retParts = new List<Part>();
            retParts.AddRange(parts);
            return retParts;
        }

        public List<IAnimatable> GetAllAnimatables()
        {
            List<IAnimatable> retParts = new List<IAnimatable>();
            foreach (Part part in GetAllParts())
            {
                if (part is IAnimatable)
                {
                    retParts.Add(part as IAnimatable);
                }
            }
            return retParts;
        }

        /// <summary>
        /// Returns the first animatable, in registry order, whose direct sub-animatables contain
        /// child (siblings excluded, not recursive). If none does, returns child or null depending
        /// on returnSelfIfNoParent.
        /// </summary>
        public IAnimatable GetRootParentAnimatable(IAnimatable child, bool returnSelfIfNoParent)
        {
            foreach (IAnimatable animatable in GetAllAnimatables())
            {
                if(animatable.GetAnimatableDriver().GetAllSubAnimatables(includeSiblings: false, recursive: false).Contains(child))
                {
                    return animatable;
                }
            }
            if(returnSelfIfNoParent)
            {
                return child;
            }
            return null;
        }

        /// <summary>
        /// Duplicates whole hierarchies. The selection is reduced to top-level parts, and each one
        /// is cloned through PartHolder.ConvertToClone, whose map from original parts to clones is
        /// merged into one map. The clones are restored together. Separate passes then rewrite
        /// references between parts from that map, the selection moves to the new top-level clones,
        /// and one undo entry is registered.
        /// </summary>
        public void HandleDuplicateSelectedParts()
        {
            List<Part> oldSelection = GetAllSelectedParts();

            List<Part> topLevelParts = GetAllTopLevelPartsFromListOfParts(oldSelection);

            Dictionary<Part, Part> oldPartsToNewParts = new Dictionary<Part, Part>();
            List<PartHolder> partHoldersToAdd = new List<PartHolder>();
            foreach (Part topLevelPart in topLevelParts)
            {
                PartHolder clonedPart = new PartHolder(topLevelPart);
                Dictionary<Part,Part> topLevelHierOldPartsToClones = clonedPart.ConvertToClone(null, true);
                foreach(Part oldPart in topLevelHierOldPartsToClones.Keys)
                { 
                    // Merging uses Add, which throws if an original part shows up in two
                    // hierarchies' maps; the top-level reduction above keeps the cloned
                    // hierarchies apart.
                    oldPartsToNewParts.Add(oldPart, topLevelHierOldPartsToClones[oldPart]);
                }
                partHoldersToAdd.Add(clonedPart);
            }
            PartSpawner.Instance.Restore(partHoldersToAdd);

            //fixup joint/motor links. pose blend weight points. IK chain references if needed
            List<MotorJointLink> duplicatedJointLinks = new List<MotorJointLink>();
            foreach (Part oldPart in oldPartsToNewParts.Keys)
            {
                //fixup joint/motor links
                if (oldPart is ArticulationJoint)
                {
                    MotorJointLink oldLink = (oldPart as ArticulationJoint).motorLink;
                    if (oldLink != null)
                    {
                        Motor oldMotor = oldLink.motor;
                        Motor newMotor = oldMotor; //if we didnt clone it, we leave it the same
                        // If the linked motor was also duplicated, the cloned joint is linked to
                        // the motor's clone; otherwise it shares the original motor. Each new link
                        // is kept for the undo state.
                        if (oldPartsToNewParts.ContainsKey(oldMotor))
                        {
                            newMotor = oldPartsToNewParts[oldMotor] as Motor;
                        }
                        // Registering the new link stores it on the cloned joint and its motor;
                        // redoing the duplicate registers it again.
                        MotorJointLink newLink = new MotorJointLink(oldPartsToNewParts[oldPart] as ArticulationJoint, newMotor);
                        newLink.RegisterWithJointAndMotor();
                        duplicatedJointLinks.Add(newLink);
                    }
                    continue;
                }
            }

            //fixup IK chain references
            foreach (Part oldPart in oldPartsToNewParts.Keys)
            {
                // The root joint and tip point are rewritten only when they were cloned too;
                // otherwise these fields keep whatever ConvertToClone left in them.
                if (oldPart is IKChain)
                {
                    IKChain newChain = oldPartsToNewParts[oldPart] as IKChain;
                    if (newChain == null)
                    {
                        continue;
                    }

                    ArticulationJoint rootJoint = (oldPart as IKChain).rootJoint;
                    if (rootJoint != null && oldPartsToNewParts.ContainsKey(rootJoint))
                    {
                        newChain.rootJoint = oldPartsToNewParts[rootJoint] as ArticulationJoint;
                    }

                    Structure tipPoint = (oldPart as IKChain).TipPoint;
                    if (tipPoint != null && oldPartsToNewParts.ContainsKey(tipPoint))
                    {
                        newChain.TipPoint = oldPartsToNewParts[tipPoint] as Structure;
                    }
                }
            }

            //remap the animatables of the cloned target poses
            foreach (Part oldPart in oldPartsToNewParts.Keys)
            {
                // Both the original and its mapped clone must be TargetPose; the remap receives
                // the full old-to-clone map.
                if (oldPart is TargetPose && oldPartsToNewParts[oldPart] is TargetPose)
                {
                    (oldPartsToNewParts[oldPart] as TargetPose).RemapAnimatablesAfterClone(oldPartsToNewParts);
                }
            }

            //fix up pose blend weight points and recreate them. also send messages for the new weight points
            foreach (Part oldPart in oldPartsToNewParts.Keys)
            {
                if (oldPart is PoseBlend)
                {
                    PoseBlend oldPoseBlend = oldPart as PoseBlend;
                    if (oldPoseBlend != null && oldPartsToNewParts[oldPoseBlend] is PoseBlend) //it should always be
                    {
                        List<PoseBlend.PoseBlendWeightPoint> clonedWeightPoints = new List<PoseBlend.PoseBlendWeightPoint>();
                        // Weight points are rebuilt from scratch. Each keeps its 2D position, and
                        // a point survives only if its target pose was cloned too. A blend with
                        // points for P1 (cloned) and P2 (not cloned) gives a clone with one point,
                        // which points at P1's clone.
                        foreach (PoseBlend.PoseBlendWeightPoint weigthPoint in oldPoseBlend.weightPoints)
                        {
                            UnityEngine.Vector2 clonedPosition = weigthPoint.position;
                            TargetPose clonedTargetPose = null;
                            // Scans the map's keys for the point's pose, then takes that pose's
                            // clone.
                            foreach (Part oldButWithTargetPose in oldPartsToNewParts.Keys)
                            {
                                if(oldButWithTargetPose is TargetPose && oldButWithTargetPose == weigthPoint.targetPose)
                                {
                                    if(oldPartsToNewParts[oldButWithTargetPose] is TargetPose)
                                    {
                                        clonedTargetPose = oldPartsToNewParts[oldButWithTargetPose] as TargetPose;
                                    }
                                }
                            }
                            if (clonedTargetPose == null)
                            {
                                continue;
                            }
                            PoseBlend.PoseBlendWeightPoint newPoint = new PoseBlend.PoseBlendWeightPoint(
                                clonedTargetPose,
                                clonedPosition);
                            clonedWeightPoints.Add(newPoint);
                        }
                        (oldPartsToNewParts[oldPoseBlend] as PoseBlend).weightPoints = clonedWeightPoints;
                        // One added-event per surviving point, carrying its index in the new list.
                        for (int i = 0; i < clonedWeightPoints.Count; i++)
                        {
                            EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseAdded(oldPartsToNewParts[oldPoseBlend] as PoseBlend, clonedWeightPoints[i], i));
                        }
                    }
                }
            }

            // Read before SetSelection below, so this is the selection from before duplicating,
            // which the selection state stores as the old selection.
            List<Part> oldSelectedParts = Instance.GetAllSelectedParts();
            List<Part> newSelectedParts = new List<Part>();
            // Only the top-level clones, one per PartHolder, become selected.
            foreach (PartHolder partHolder in partHoldersToAdd)
            {
                newSelectedParts.Add(partHolder.part);
            }

            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(SelectionUtil.PartsToSelectables(newSelectedParts));

            PartsDuplicatedCommandState partsAdded = new PartsDuplicatedCommandState(partHoldersToAdd, duplicatedJointLinks);
            PartSelectionCommandState partSelection = new PartSelectionCommandState(oldSelectedParts, newSelectedParts);

            // Both states are registered in one wrapper, so a single command covers the duplicated
            // parts and the selection change.
            List<ICommandState> iCommands = new List<ICommandState>() { partsAdded, partSelection };
            StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(iCommands
                , "Parts Duplicated"));
        }

        /// <summary>
        /// Flattens each holder to its part plus its child parts; the list overload reduces this
        /// back to top-level parts, so a holder nested inside another is handled once.
        /// </summary>
        public void DeleteParts(List<PartHolder> holders, bool undoable)
        {
            List<Part> doleteParts = new List<Part>();
            foreach (PartHolder holder in holders)
            {
                doleteParts.Add(holder.part);
                doleteParts.AddRange(holder.GetAllChildParts());
            }
            DeleteParts(doleteParts, undoable);
        }

        /// <summary>
        /// The order of steps matters here. Holders for the top-level parts are built first. Each
        /// part in the hierarchies is then unhooked from other parts, and where it sat is recorded.
        /// Motor links, animation tracks and control maps are detached after that, and then the
        /// views are destroyed. Last, if undoable, every record goes into one
        /// PartsDeletedCommandState together with a selection state.
        /// </summary>
        public void DeleteParts(List<Part> partsToDelete, bool undoable)
        {
            List<Part> topLevelParts = GetAllTopLevelPartsFromListOfParts(partsToDelete);

            List<PartHolder> partsHoldersDeleted = new List<PartHolder>();
            foreach (Part part in topLevelParts)
            {
                PartHolder partHolder = new PartHolder(part);
                partsHoldersDeleted.Add(partHolder);
            }

            //some fixup stuffs
            Dictionary<MotorJointLink, int> jointLinkIndex = new Dictionary<MotorJointLink, int>();
            // These dictionaries record what was removed and its position, such as a pose's index
            // inside a mixer, and are all handed to PartsDeletedCommandState.
            Dictionary<EffectorPart, SerialController> controllerForEffectors = new Dictionary<EffectorPart, SerialController>();
            Dictionary<PhysicsChain, List<PhysicsChainNode>> parentPhysicsChainsAndNodes = new Dictionary<PhysicsChain, List<PhysicsChainNode>>();
            Dictionary<IKChain, List<Part>> parentIKChainsAndConnections = new Dictionary<IKChain, List<Part>>();
            Dictionary<TargetPose, List<IAnimatableDriverTarget>> targetPosesAndPoses = new Dictionary<TargetPose, List<IAnimatableDriverTarget>>();
            Dictionary<ILiveControlMap, (ControlScheme, int)> controlMapsAndControlSchemeDictionary = new Dictionary<ILiveControlMap, (ControlScheme, int)>();
            Dictionary<PoseBlend, List<(PoseBlend.PoseBlendWeightPoint, int)>> poseBlendsAndPoints = new Dictionary<PoseBlend, List<(PoseBlend.PoseBlendWeightPoint, int)>>();
            Dictionary<PoseMixer, Dictionary<TargetPose, int>> poseMixersAndPoses = new Dictionary<PoseMixer, Dictionary<TargetPose, int>>();
            Dictionary<MovementAnimationTrack, int> movementTracksAndIndex = new Dictionary<MovementAnimationTrack, int>();
            Dictionary<ControlMap_Movement, ControlMap_DimensionalMovement> subMovementsAndDimensionalMother = new Dictionary<ControlMap_Movement, ControlMap_DimensionalMovement>();
            Dictionary<ControlMap_Movement, int> subMovementIndex = new Dictionary<ControlMap_Movement, int>();

            List<IMovementPostProcessor> parentMovementPostProcessorsToRemovedFromEnabledList = new List<IMovementPostProcessor>();

            // totalParts holds every part in the deleted hierarchies, and the cleanup passes below
            // walk this list.
            List<Part> totalParts = new List<Part>();
            foreach (PartHolder holder in partsHoldersDeleted)
            {
                totalParts.Add(holder.part);
                totalParts.AddRange(holder.GetAllChildParts());
            }

            List<ISelectable> selectablesInParts = new List<ISelectable>();

            foreach (Part part in totalParts)
            {
                if (part is Motor)
                {
                    Motor motor = part as Motor;
                    // Records each link's position in the motor's list. The first recorded index
                    // wins, and because no link is removed until after this loop, the indexes are
                    // those of the original list.
                    for (int i = 0; i < motor.jointLinks.Count; i++)
                    {
                        if (!jointLinkIndex.ContainsKey(motor.jointLinks[i]))
                        {
                            jointLinkIndex.Add(motor.jointLinks[i], i);
                        }
                    }
                }

                if (part is EffectorPart)
                {
                    EffectorPart effector = part as EffectorPart;
                    // For an effector bound to a serial controller, the controller is recorded and
                    // the effector is removed from the controller's metadata. If the effector has
                    // a serial effector, that is removed from the controller as well.
                    SerialController serialController = SerialCommsManager.Instance.GetControllerForHardwareEffector(effector);
                    if (serialController != null)
                    {
                        controllerForEffectors.Add(effector, serialController);
                        SerialCommsManager.Instance.GetMetaDataForController(serialController).RemoveEffector(effector);
                        if (effector.GetSerialEffector() != null)
                        {
                            serialController.RemoveEffector(effector.GetSerialEffector());
                        }
                    }

                    // Post-processor pairings are broken from both ends: a follower detaches from
                    // its leader, and a leader detaches from each of its followers. Each processor
                    // is recorded once.
                    if(effector.postProcessorAsFollower != null)
                    {
                        if(!parentMovementPostProcessorsToRemovedFromEnabledList.Contains(effector.postProcessorAsFollower))
                        {
                            parentMovementPostProcessorsToRemovedFromEnabledList.Add(effector.postProcessorAsFollower);
                        }
                        (effector.postProcessorAsFollower.Leader as EffectorPart).RemovePostProcessorAsLeader(effector.postProcessorAsFollower);
                    }

                    if (effector.postProcessorsAsLeader.Count > 0)
                    {
                        foreach(IMovementPostProcessor follower in effector.postProcessorsAsLeader)
                        {
                            if (!parentMovementPostProcessorsToRemovedFromEnabledList.Contains(follower))
                            {
                                parentMovementPostProcessorsToRemovedFromEnabledList.Add(follower);
                            }
                            (follower.Follower as EffectorPart).RemovePostProcessorAsFollower(follower);
                        }
                    }
                }

                //sometimes a part hang on to a link but isnt connected to a motor. need to serialize that motor link blind as well. 
                if (part is ArticulationJoint)
                {
                    ArticulationJoint joint = part as ArticulationJoint;
                    if (joint.motorLink != null)
                    {
                        if (!jointLinkIndex.ContainsKey(joint.motorLink))
                        {
                            // Picks up links held by a joint whose motor isn't being deleted. The
                            // index is the link's place in that motor's list, read before any link
                            // is removed.
                            jointLinkIndex.Add(joint.motorLink, joint.motorLink.motor.jointLinks.IndexOf(joint.motorLink));
                        }
                    }

                    if (joint.associatedNode != null)
                    {
                        // Nodes are grouped under their chain and removed from that chain right
                        // away.
                        if (!parentPhysicsChainsAndNodes.ContainsKey(joint.associatedNode.parentChain))
                        {
                            parentPhysicsChainsAndNodes.Add(joint.associatedNode.parentChain, new List<PhysicsChainNode>());
                        }
                        parentPhysicsChainsAndNodes[joint.associatedNode.parentChain].Add(joint.associatedNode);
                        joint.associatedNode.parentChain.RemoveNodes(new List<PhysicsChainNode>() { joint.associatedNode });
                    }
                }

                //we do these individually and not at the end, as the rebuild of particular parent objects cause events that cuases UI to send individual requests to it's
                // links nd associations. we cant do the whole removal and then clear them. Since that could include having it try to re-request the link from a part
                // that isnt in the scene anymore, which is about to be cleared from the registry too.
                if (parts.Contains(part))
                {
                    parts.Remove(part);
                }

                // The `as` cast adds null for a part that isn't an ISelectable.
                if(part != null)
                    selectablesInParts.Add(part as ISelectable);

                // An IK chain whose root joint or tip point is this part has that field cleared,
                // and the part is recorded under the chain. Because of the else-if, only the root
                // would be cleared if one part held both.
                foreach (IKChain ikChain in GetParts<IKChain>())
                {
                    bool removalNeeded = false;
                    if (ikChain.rootJoint == part)
                    {
                        ikChain.rootJoint = null;
                        removalNeeded = true;
                    }
                    else if (ikChain.TipPoint == part)
                    {
                        ikChain.TipPoint = null;
                        removalNeeded = true;
                    }

                    if (removalNeeded)
                    {
                        if (!parentIKChainsAndConnections.ContainsKey(ikChain))
                        {
                            parentIKChainsAndConnections.Add(ikChain, new List<Part>());
                        }
                        parentIKChainsAndConnections[ikChain].Add(part);
                    }
                }

                if (part is IAnimatable)
                {
                    foreach (TargetPose targetPose in GetParts<TargetPose>())
                    {
                        // The pose's driver target for this animatable is read before
                        // DeleteAnimatable, so the value survives in the record. No undo state is
                        // created there; any undo entry comes from this method.
                        Dictionary<IAnimatable, IAnimatableDriverTarget> currentPose = targetPose.GetCurrentPose(includeInvisibleFilters: false);
                        if (currentPose.ContainsKey(part as IAnimatable))
                        {
                            targetPose.DeleteAnimatable(new List<IAnimatable>() { part as IAnimatable }, createUndoState: false);
                            if (!targetPosesAndPoses.ContainsKey(targetPose))
                            {
                                targetPosesAndPoses.Add(targetPose, new List<IAnimatableDriverTarget>());
                            }
                            targetPosesAndPoses[targetPose].Add(currentPose[part as IAnimatable]);
                        }
                    }
                }

                if (part is TargetPose)
                {
                    foreach (PoseBlend poseBlend in GetParts<PoseBlend>())
                    {
                        PoseBlend.PoseBlendWeightPoint w_point = poseBlend.GetBlendWeightPointForPose(part as TargetPose);
                        if (w_point != null)
                        {
                            //save the index of the wp, and delete it
                            int index = poseBlend.weightPoints.IndexOf(w_point);

                            poseBlend.DeletePoses(new List<TargetPose>() { part as TargetPose });
                            if (!poseBlendsAndPoints.ContainsKey(poseBlend))
                            {
                                poseBlendsAndPoints.Add(poseBlend, new List<(PoseBlend.PoseBlendWeightPoint, int)>());
                            }
                            poseBlendsAndPoints[poseBlend].Add((w_point, index));
                        }
                    }

                    foreach (PoseMixer poseMixer in GetParts<PoseMixer>())
                    {
                        if (poseMixer.targetPoses.Contains(part as TargetPose))
                        {
                            //save the index of the pose, and delete it
                            int index = poseMixer.targetPoses.IndexOf(part as TargetPose);

                            // DeletePoses fills this command state with the internal tracks and
                            // submaps it removed. Those are then copied into the dictionaries
                            // handed to the undo state.
                            PoseMixerPosesChangedCommandState posesState = new PoseMixerPosesChangedCommandState(poseMixer);

                            poseMixer.DeletePoses(new List<TargetPose>() { part as TargetPose }, deleteSubtracksAndSubmaps: true, csToModify: posesState);

                            EventsManager.Instance.SendEvent(new UIEvent_PoseMixerTargetPoseRemoved(poseMixer, part as TargetPose));

                            if (!poseMixersAndPoses.ContainsKey(poseMixer))
                            {
                                poseMixersAndPoses.Add(poseMixer, new Dictionary<TargetPose, int>());
                            }
                            poseMixersAndPoses[poseMixer].Add(part as TargetPose, index);

                            foreach (MovementAnimationTrack track in posesState.removedInternalTracks.Keys)
                            {
                                movementTracksAndIndex.Add(track, posesState.removedInternalTracks[track]);
                            }
                            foreach (ControlMap_Movement track in posesState.removedSubmapsToIndex.Keys)
                            {
                                subMovementIndex.Add(track, posesState.removedSubmapsToIndex[track]);
                            }
                            foreach (ControlMap_Movement track in posesState.removedSubmapsToParentDimensional.Keys)
                            {
                                subMovementsAndDimensionalMother.Add(track, posesState.removedSubmapsToParentDimensional[track]);
                            }
                        }
                    }
                }
            }

            // Links are detached only now, after every index has been read. Removing them inside
            // the loop would shift later positions: with links [L0, L1, L2], removing L0 first
            // would make a joint's IndexOf(L2) return 1 instead of 2.
            foreach (MotorJointLink link in jointLinkIndex.Keys)
            {
                link.motor.RemoveJointLink(link);
                link.articulationJoint.motorLink = null;
            }

            Dictionary<BotAnimationTrack, IAnimatable> tracksAndAnims = new Dictionary<BotAnimationTrack, IAnimatable>();
            // Every track, in every clip, that is bound to a deleted animatable gets unbound. The
            // part's Name is kept in cachedAnimatableName and the binding in tracksAndAnims.
            foreach (Part part in totalParts)
            {
                if (part is IAnimatable)
                {
                    foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
                    {
                        foreach (BotAnimationTrack track in clip.animationTracks)
                        {
                            if (track.animatable == part)
                            {
                                tracksAndAnims.Add(track, track.animatable);
                                track.cachedAnimatableName = (track.animatable as Part).Name;
                                track.animatable = null;
                            }
                        }
                    }
                }
            }

            //make sure we remove the animatables from control maps after the animations are cleared out. this to prevent serializing blank control maps with no animtable
            //also remember which animatables were in a control map, and remove them after. 

            foreach (Part part in totalParts)
            {
                if (part is IAnimatable)
                {
                    foreach (ControlScheme scheme in ControlSchemeManager.Instance.controlSchemes)
                    {
                        ILiveControlMap liveControlMap = scheme.GetControlMapForAnimatable(part as IAnimatable);
                        if (liveControlMap != null)
                        {
                            // The map's index within its scheme is read before deregistering.
                            int index = scheme.GetIndexOfControlmap(liveControlMap);
                            scheme.DeregisterControlMap(part as IAnimatable);
                            controlMapsAndControlSchemeDictionary.Add(liveControlMap, (scheme, index));
                        }
                    }
                }
            }

            //going to skip removing the links from serial controllers, as these will be invalidated once the effctor is destroyed, and restored when undo hits
            //same with movement tracks, these will be invalidate when the animaties breaks the links, and restored when undo hits

            StudioSelectionManager.Instance.PartSelectionSet.DeregisterSelectables(selectablesInParts);
            //destroy all parts and send events!
            foreach (PartHolder partHolder in partsHoldersDeleted)
            {
                // Only top-level views are destroyed; child views sit beneath them in the
                // transform tree and go with them. With DestroyImmediate the objects are already
                // gone when UIEvent_PartsDestroyed is sent, and that event carries every part, not
                // just the top-level ones.
                GameObject.DestroyImmediate(partHolder.part.partView.gameObject);
            }
            EventsManager.Instance.SendEvent(new UIEvent_PartsDestroyed(totalParts));


            //push the command state
            if (undoable)
            {
                List<ICommandState> commandStates = new List<ICommandState>() { new PartsDeletedCommandState(partsHoldersDeleted, jointLinkIndex,
                    controllerForEffectors, tracksAndAnims, parentPhysicsChainsAndNodes, parentIKChainsAndConnections, targetPosesAndPoses,
                    poseBlendsAndPoints, controlMapsAndControlSchemeDictionary, poseMixersAndPoses, movementTracksAndIndex, subMovementIndex,
                    subMovementsAndDimensionalMother, parentMovementPostProcessorsToRemovedFromEnabledList)};

                // The selection is cleared only on the undoable path. The selection state stores
                // the original partsToDelete, not only the top-level parts, as the old selection.
                StudioSelectionManager.Instance.PartSelectionSet.ClearSelection();
                PartSelectionCommandState partSelection = new PartSelectionCommandState(partsToDelete, new List<Part>());
                commandStates.Add(partSelection);

                MultipleCommandWrapper partsDeleted = new MultipleCommandWrapper(commandStates
                    , "Part Deleted");

                StudioUndo.Instance.RegisterCommandState(partsDeleted);
            }
        }

        public void DeleteAllSelectedParts()
        {
            // The selection is captured now, and the modal's confirm callback later deletes this
            // list undoably. A count above one gets the plural wording, so zero or one gets the
            // singular.
            List<Part> selectedParts = GetAllSelectedParts();
            string title = selectedParts.Count > 1 ? "Delete Selected Parts?" : "Delete Selected Part?";
            string description = selectedParts.Count > 1 ? "Are you sure you want to delete these parts? Any child parts will be deleted as well."
                : "Are you sure you want to delete this part? Any child parts will be deleted as well."; 

            GenericModalData genericModal = new GenericModalData(title, description, () => 
            {
                DeleteParts(selectedParts, true);
            });
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(genericModal));
        }

        /// <summary>
        /// Only top-level view objects are deactivated; their children become inactive in the
        /// hierarchy with them, and the registry is untouched.
        /// </summary>
        public void HideAllParts()
        {
            foreach (Part part in GetTopLevelParts())
            {
                part.partView.gameObject.SetActive(false);
            }
        }

        public void UnhideAllParts()
        {
            foreach (Part part in GetTopLevelParts())
            {
                part.partView.gameObject.SetActive(true);
            }
        }

        // Transform methods
        public void ReparentPart(Part target, Part newParent)
        {
            // Both branches keep the part's world pose, since SetParent's worldPositionStays
            // defaults to true. The home local position and rotation are then reset to the new
            // local values.
            if (newParent != null)
            {
                target.partView.transform.SetParent(newParent.partView.transform, true);
            }
            else
            {
                target.partView.transform.SetParent(partSpawn);
            }
            target.SetHomeLocalPosition(target.partView.transform.localPosition, false);
            target.SetHomeLocalRotation(target.partView.transform.localRotation, false);

            EventsManager.Instance.SendEvent(new UIEvent_PartReparented(target, newParent));
        }

        /// <summary>
        /// Changes the part's place among its siblings, which is the order GetTopLevelParts and the
        /// child queries follow.
        /// </summary>
        public void SetPartSiblingIndex(Part target, int index)
        {
            target.partView.transform.SetSiblingIndex(index);
            EventsManager.Instance.SendEvent(new UIEvent_PartIndexChanged(target, index));
        }


        /// <summary>
        /// Builds one jog that sends every non-ignored animatable home. Each animatable is driven
        /// by the highest-level driver that covers it, in this order: pose blends, pose mixers,
        /// event casters, articulation roots, and last the motors no articulation already covers.
        /// </summary>
        public Jogger.JogParams GetJogToHomeParams(List<IAnimatable> animatablesWithSubanimatablesToIngore)
        {
            Jogger.JogParams retParams = new Jogger.JogParams(new List<IAnimatableDriverTarget>());

            List<IAnimatable> allIgnoredAnimatables = new List<IAnimatable>();
            // Expands the ignore list with every sub-animatable, siblings included and
            // recursively, adding each one once.
            foreach (IAnimatable animatable in animatablesWithSubanimatablesToIngore)
            {
                if (!allIgnoredAnimatables.Contains(animatable))
                {
                    allIgnoredAnimatables.Add(animatable);
                }

                foreach (IAnimatable subAnimatable in animatable.GetAnimatableDriver().GetAllSubAnimatables(includeSiblings: true, recursive: true))
                {
                    if (!allIgnoredAnimatables.Contains(subAnimatable))
                    {
                        allIgnoredAnimatables.Add(subAnimatable);
                    }
                }
            }

            //blends and mixers first, as these also reference the movement anims
            //then event casters, then articulations, and lastly motors that no articulation handles
            // the reason all of this is here is to ensure all Animatables are moving towards "home", and then once they are home that's also the end of the jog
            // so we know at the end "home" was pretty accurate, if possibly imperfect

            //only handle non disabled animatables
            foreach (PoseBlend poseBlend in GetParts<PoseBlend>())
            {
                if (!allIgnoredAnimatables.Contains(poseBlend))
                {
                    IAnimatableDriverTarget poseBlendHomeTarget = poseBlend.GetAnimatableDriver().GetHomeTarget();
                    retParams.targets.Add(poseBlendHomeTarget);
                    // Blend and mixer home targets are also added to
                    // animatablesToIgnoreSubanimatablesAndSiblings; the targets from event
                    // casters, joints and motors below are not.
                    retParams.animatablesToIgnoreSubanimatablesAndSiblings.Add(poseBlendHomeTarget);
                }
            }

            //only handle non disabled animatables
            foreach (PoseMixer poseMixer in GetParts<PoseMixer>())
            {
                if (!allIgnoredAnimatables.Contains(poseMixer))
                {
                    IAnimatableDriverTarget poseMixerHomeTarget = poseMixer.GetAnimatableDriver().GetHomeTarget();
                    retParams.targets.Add(poseMixerHomeTarget);
                    retParams.animatablesToIgnoreSubanimatablesAndSiblings.Add(poseMixerHomeTarget);
                }
            }
            
            //Now with event casters. they drive whole poses, but are stateless.
            foreach (EventCaster eventCaster in GetParts<EventCaster>())
            {
                // An event caster contributes a target only when its driver returns a home target.
                if (!allIgnoredAnimatables.Contains(eventCaster)
                    && eventCaster.GetAnimatableDriver().GetHomeTarget() != null)  //null check just in case
                {
                    retParams.targets.Add(eventCaster.GetAnimatableDriver().GetHomeTarget());
                }
            }

            //now with all the Articulations. these are medium priority as they drive lots of stuff
            //for all articulation joints (that is not a sibling of a previous articulation), asking for the home pos will ensure it's stateless children into the pose
            //cache the motors as we go.
            //note articulations wont call their sibling subjoints, but will only call the main joint. Make sure it's only that one.
            List<Motor> motorsHandledInArticulations = new List<Motor>();
            // A joint that is a sibling of an already chosen root adds no target of its own. For
            // joint A with sibling B and motor M under it, A's home target is added, B is skipped,
            // and M is recorded so the motor pass skips it.
            List<ArticulationJoint> articulationRootJoints = new List<ArticulationJoint>();
            foreach (ArticulationJoint joint in GetParts<ArticulationJoint>())
            {
                if (!allIgnoredAnimatables.Contains(joint))
                {
                    bool isSiblingOfExistingArticulation = false;
                    foreach(ArticulationJoint existingJoint in articulationRootJoints)
                    {
                        if (existingJoint.GetAnimatableDriver().GetAllSiblingAnimatables().Contains(joint))
                        {
                            isSiblingOfExistingArticulation = true;
                            break;
                        }
                    }

                    if(!isSiblingOfExistingArticulation)
                    {
                        retParams.targets.Add(joint.GetAnimatableDriver().GetHomeTarget());
                        articulationRootJoints.Add(joint);
                        foreach (IAnimatable subMotors in joint.GetAnimatableDriver().GetAllSubAnimatables(includeSiblings: false, recursive: true))
                        {
                            if (!motorsHandledInArticulations.Contains(subMotors as Motor))
                            {
                                motorsHandledInArticulations.Add(subMotors as Motor);
                            }
                        }
                    }
                }
            }

            //lastly, check motors. these are lowest priority, as they are often flooded from higher level commands
            foreach (Motor motor in GetParts<Motor>())
            {
                // A motor gets its own home target only when it is neither ignored nor covered by
                // an articulation root.
                if (!allIgnoredAnimatables.Contains(motor)
                    && !motorsHandledInArticulations.Contains(motor))
                {
                    retParams.targets.Add(motor.GetAnimatableDriver().GetHomeTarget());
                }
            }

            return retParams;
        }
    }
}
