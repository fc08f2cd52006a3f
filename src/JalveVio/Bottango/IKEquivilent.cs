/*
 * Builds a simulated copy of an IK chain as new GameObjects under a given transform, so that a
 * HybridInverseKinematicsNode solves against these objects rather than the real part views. The
 * constructor first recreates the root joint's ancestors as empty holders. It then walks the
 * PartHolder tree from the root joint to the chain's tip point, spawning one object per part on
 * the way. After the solver is configured and processed, each solver node is matched back to its
 * part through a GameObject-to-Part map, and the joint's IKJointEquivilent is configured with that
 * node. The joint map then serves sync toggling and per-joint lookup, and UpdateSolver runs a
 * solve on request.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

namespace JalveVio.Bottango
{
    public class IKEquivilent
    {
        public IKChain iKChain;

        public GameObject rootObject;

        /// <summary>
        /// Holds the root joint and every chain joint except the tip point, each mapped to the
        /// component on its sim object.
        /// </summary>
        public Dictionary<ArticulationJoint, IKJointEquivilent> jointEquivilents = new Dictionary<ArticulationJoint, IKJointEquivilent>();

        private HybridInverseKinematicsNode ikComponent;

        public Transform topLevelParent;

        public IKEquivilent(IKChain iKChain, Transform parentTransform, GameObject debugPrefab= null)
        {
            this.iKChain = iKChain;

            PartHolder rootHolder = new PartHolder(iKChain.rootJoint);

            // Index 0 is attached to parentTransform and each later entry nests under the one
            // before, so this order decides the holder hierarchy.
            List<Part> parentPartsToRoot = PartDepot.Instance.GetAllParentsInAscendingOrderOfPart(iKChain.rootJoint);

            Transform previousParentTransform = null;
            topLevelParent = null;

            //spawn parents
            for (int i = 0; i < parentPartsToRoot.Count; i++)
            {
                GameObject parentObject = new GameObject(parentPartsToRoot[i].Name + " parent holder");

                if (i == 0)
                {
                    parentObject.transform.parent = parentTransform;
                    topLevelParent = parentObject.transform;
                }
                else
                {
                    parentObject.transform.parent = previousParentTransform;
                }
                previousParentTransform = parentObject.transform;

                // Local poses are copied, so the holders reproduce the real world pose only if
                // this nesting mirrors the real parent chain.
                parentObject.transform.localPosition = parentPartsToRoot[i].partView.transform.localPosition;
                parentObject.transform.localRotation = parentPartsToRoot[i].partView.transform.localRotation;
            }

            //spawn simulated chain
            Dictionary<GameObject, Part> partByGO = new Dictionary<GameObject, Part>();

            if(debugPrefab != null)
            {
                rootObject = Object.Instantiate(debugPrefab);
                rootObject.name = iKChain.rootJoint.Name + " sim";
            }
            else
            {
                rootObject = new GameObject(iKChain.rootJoint.Name + " sim");
            }
            partByGO.Add(rootObject, iKChain.rootJoint);

            // With no ancestors the loop above leaves this null, and the sim root hangs directly
            // under parentTransform.
            if (previousParentTransform == null)
            {
                rootObject.transform.parent = parentTransform;
            }
            else
            {
                rootObject.transform.parent = previousParentTransform;
            }

            rootObject.transform.localPosition = iKChain.rootJoint.partView.transform.localPosition;
            rootObject.transform.localRotation = iKChain.rootJoint.partView.transform.localRotation;

            List<Part> partsToSpawn = new List<Part>();
            List<ArticulationJoint> toRootOrder = iKChain.GetAllJointsFromRootToTip();
            foreach (ArticulationJoint joint in toRootOrder)
            {
                partsToSpawn.Add(joint);
            }
            // The tip point goes last, so the final index marks the end of the chain; index 0 is
            // skipped below because the root object already exists.
            partsToSpawn.Add(iKChain.TipPoint);

            ikComponent = rootObject.AddComponent<HybridInverseKinematicsNode>();
            ikComponent.solveOnUpdate = false;

            IKJointEquivilent rootJointEquivilent = rootObject.AddComponent<IKJointEquivilent>();
            jointEquivilents.Add(iKChain.rootJoint, rootJointEquivilent);

            // This index advances only when the exact target part is spawned. For example, if
            // joint C sits under a non-chain part B below the root, the first pass spawns a tagged
            // "B sim" and stays at 1; the next pass spawns "C sim" and moves to 2.
            int nextLookingIndex = 1;
            PartHolder previouslySpawnedHolder = rootHolder;
            Transform previousSpawnedTransform = rootObject.transform;
            Transform lastChainTransform = null;

            while (nextLookingIndex < partsToSpawn.Count)
            {
                Part part = partsToSpawn[nextLookingIndex];

                PartHolder spawnedHolder = null;
                // A child holder is chosen when it is the target part or has the target among its
                // descendants, which steps the walk one level down toward the target.
                foreach (PartHolder child in previouslySpawnedHolder.children)
                {
                    if(child.part == part || child.GetAllChildParts().Contains(part))
                    {
                        spawnedHolder = child;
                        break;
                    }
                }

                //spawn the next object
                GameObject spawnedGO;
                // The debug prefab is used only for chain parts; intermediate parts always get
                // bare objects.
                if (debugPrefab != null && spawnedHolder.part == part)
                {
                    spawnedGO = Object.Instantiate(debugPrefab);
                    spawnedGO.name = spawnedHolder.part.Name + " sim";
                }
                else
                {
                    spawnedGO = new GameObject(spawnedHolder.part.Name + " sim");
                }
                partByGO.Add(spawnedGO, spawnedHolder.part);
                spawnedGO.transform.parent = previousSpawnedTransform;
                previousSpawnedTransform = spawnedGO.transform;
                // World pose is copied here, unlike the holders above, so each sim object lines up
                // with its real part directly.
                spawnedGO.transform.position = spawnedHolder.part.partView.transform.position;
                spawnedGO.transform.rotation = spawnedHolder.part.partView.transform.rotation;


                if (spawnedHolder.part == part)
                {
                    // The last entry is the tip point: it gets no joint component and becomes the
                    // solver's end node.
                    if (nextLookingIndex == partsToSpawn.Count - 1)
                    {
                        lastChainTransform = spawnedGO.transform;
                    }
                    else
                    {
                        ArticulationJoint joint = part as ArticulationJoint;
                        IKJointEquivilent jointEquivilent = spawnedGO.AddComponent<IKJointEquivilent>();
                        jointEquivilents.Add(joint, jointEquivilent);
                    }
                    nextLookingIndex++;
                }
                else
                {
                    // Intermediate parts stay in the hierarchy to carry the real offsets but are
                    // tagged so the solver can leave them out.
                    spawnedGO.tag = "ExcludeFromIK";
                }
                previouslySpawnedHolder = spawnedHolder;
            }
            ikComponent.mode = IKMode.PBD;
            ikComponent.enableJointLimits = true;
            ikComponent.jointLimitStrength = 1;
            ikComponent.useStrictLimits = true;
            ikComponent.rootNode = rootObject.transform;
            ikComponent.endNode = lastChainTransform;

            // The chain's matchTargetRotation flag drives both the end-orientation constraint and
            // whether that constraint is in global space.
            ikComponent.constrainEndOrientation = iKChain.matchTargetRotation;
            ikComponent.constrainInGlobalSpace = iKChain.matchTargetRotation;
            ikComponent.targetTransform = iKChain.partView.transform;

            // Reset and processing come before reading nodes, because the loop below depends on
            // the node list they fill.
            ikComponent.ResetAll();
            ikComponent.ProcessChain();


            for (int i = 0; i < ikComponent.nodes.Count; i++)
            {
                Part part = partByGO[ikComponent.nodes[i].jointTransform.gameObject];
                if (part is ArticulationJoint)
                {
                    ArticulationJoint joint = part as ArticulationJoint;
                    // The root joint's component is found here too, as it was added to the map
                    // before the spawn loop.
                    IKJointEquivilent jointEquivilent = GetJointEquivilentForJoint(joint);
                    jointEquivilent.Configure(joint, ikComponent.nodes[i]);
                }
            }
        }

        /// <summary>
        /// Only the top-level parent is destroyed; when the chain root has no parents it stays null
        /// and the sim root is destroyed instead.
        /// </summary>
        public void Destroy()
        {
            // The sim root is nested under the last holder, so destroying the top level removes
            // the whole simulated copy.
            if(topLevelParent != null)
            {
                GameObject.Destroy(topLevelParent.gameObject);
            }
            else if (rootObject != null)
            {
                GameObject.Destroy(rootObject);
            }
        }

        public void SetSyncronizeWithParts(bool sync)
        {
            // The flag is set on every stored equivalent, including the root's.
            foreach(ArticulationJoint joint in jointEquivilents.Keys)
            {
                jointEquivilents[joint].sync = sync;
            }
        }

        /// <summary>
        /// Returns null for joints outside this chain, and also for the tip point, which never gets
        /// an equivalent.
        /// </summary>
        public IKJointEquivilent GetJointEquivilentForJoint(ArticulationJoint joint)
        {
            if(jointEquivilents.ContainsKey(joint))
            {
                return jointEquivilents[joint];
            }
            return null;
        }

        public void UpdateSolver()
        {
            ikComponent.UpdateSolver();
        }
    }

}
