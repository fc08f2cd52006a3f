/*
 * Edits the physics settings of the chain node attached to an articulation joint, and lets the
 * user delete that node together with its descendants. Configure takes the node from the joint,
 * and UpdateView picks which group of objects is active from the parent chain's configuration
 * type. In advanced mode each numeric input reads and writes one field of node.configuration. Undo
 * for those inputs uses a PhysicsChainNodeConfigurationChanged command state that the input builds
 * and captures when updated. Deletion waits for a confirmation modal, then calls SimulationManager
 * and registers the removal with StudioUndo.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Bottango.Articulation;

public class PhysicsChainNodeConfigCell : BaseMenu
{
	/// <summary>
	/// Node being edited, taken from the joint's associatedNode; every input lambda reads it at
	/// call time instead of copying its values.
	/// </summary>
	PhysicsChainNode node;

	/// <summary>
	/// Objects shown only when the parent chain's type is anything other than Simple.
	/// </summary>
	[SerializeField]
	List<GameObject> advancedObjects;
	[SerializeField]
	List<GameObject> simpleObjects;

	[SerializeField]
	StudioFloatInputField massInput;
	[SerializeField]
	StudioFloatInputField stiffnessInput;
	[SerializeField]
	StudioFloatInputField torqueInput;
	[SerializeField]
	StudioFloatInputField dampingInput;
	[SerializeField]
	StudioFloatInputField frictionInput;

    [SerializeField]
    StudioFloatInputField centerOfMassX;
    [SerializeField]
    StudioFloatInputField centerOfMassY;
    [SerializeField]
    StudioFloatInputField centerOfMassZ;

    public void Configure(Part part)
    {      
        // The part must be an ArticulationJoint; any other part makes the cast null and this line
        // throws.
        node = (part as ArticulationJoint).associatedNode;

        UpdateView();
    }

	void UpdateView()
    {
        // In Simple mode only the object groups are switched; the numeric inputs are configured
        // only on the advanced branch.
        if(node.parentChain.configType == PhysicsChain.ConfigType.Simple)
        {
            foreach(GameObject gameObject in simpleObjects)
            {
                gameObject.SetActive(true);
            }
            foreach (GameObject gameObject in advancedObjects)
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            foreach (GameObject gameObject in simpleObjects)
            {
                gameObject.SetActive(false);
            }
            foreach (GameObject gameObject in advancedObjects)
            {
                gameObject.SetActive(true);
            }

            // The updater ignores the float it receives and calls Capture instead, so the command
            // state takes whatever the node's configuration holds at that moment.
            massInput.Configure(() => { return node.configuration.Mass; },
             (float f) =>
             {
                 node.configuration.Mass = f;
             },
             () => { return new PhysicsChainNodeConfigurationChanged(node); },
             (ICommandState cs, float f) =>
             {
                 PhysicsChainNodeConfigurationChanged commandState = cs as PhysicsChainNodeConfigurationChanged;
                 commandState.Capture();
             }, null);

            stiffnessInput.Configure(() => { return node.configuration.Stiffness; },
             (float f) =>
             {
                 node.configuration.Stiffness = f;
             },
             () => { return new PhysicsChainNodeConfigurationChanged(node); },
             (ICommandState cs, float f) =>
             {
                 PhysicsChainNodeConfigurationChanged commandState = cs as PhysicsChainNodeConfigurationChanged;
                 commandState.Capture();
             }, null);

            torqueInput.Configure(() => { return node.configuration.Torque; },
             (float f) =>
             {
                 node.configuration.Torque = f;
             },
             () => { return new PhysicsChainNodeConfigurationChanged(node); },
             (ICommandState cs, float f) =>
             {
                 PhysicsChainNodeConfigurationChanged commandState = cs as PhysicsChainNodeConfigurationChanged;
                 commandState.Capture();
             }, null);

            dampingInput.Configure(() => { return node.configuration.Damping; },
             (float f) =>
             {
                 node.configuration.Damping = f;
             },
             () => { return new PhysicsChainNodeConfigurationChanged(node); },
             (ICommandState cs, float f) =>
             {
                 PhysicsChainNodeConfigurationChanged commandState = cs as PhysicsChainNodeConfigurationChanged;
                 commandState.Capture();
             }, null);

            frictionInput.Configure(() => { return node.configuration.Friction; },
             (float f) =>
             {
                 node.configuration.Friction = f;
             },
             () => { return new PhysicsChainNodeConfigurationChanged(node); },
             (ICommandState cs, float f) =>
             {
                 PhysicsChainNodeConfigurationChanged commandState = cs as PhysicsChainNodeConfigurationChanged;
                 commandState.Capture();
             }, null);

            // CenterOfMass is replaced as a whole vector with one component swapped: (0, 1, 0)
            // with 0.5 entered in X becomes (0.5, 1, 0). Only these three inputs send an event,
            // UIEvent_PhysicsNodesCenterOfMassUpdated, after writing.
            centerOfMassX.Configure(() => { return node.configuration.CenterOfMass.x; },
             (float f) =>
             {
                 node.configuration.CenterOfMass = new Vector3(f, node.configuration.CenterOfMass.y, node.configuration.CenterOfMass.z);
                 EventsManager.Instance.SendEvent(new UIEvent_PhysicsNodesCenterOfMassUpdated(node));

            },
             () => { return new PhysicsChainNodeConfigurationChanged(node); },
             (ICommandState cs, float f) =>
             {
                 PhysicsChainNodeConfigurationChanged commandState = cs as PhysicsChainNodeConfigurationChanged;
                 commandState.Capture();
             }, null);

            centerOfMassY.Configure(() => { return node.configuration.CenterOfMass.y; },
             (float f) =>
             {
                 node.configuration.CenterOfMass = new Vector3(node.configuration.CenterOfMass.x, f, node.configuration.CenterOfMass.z);
                 EventsManager.Instance.SendEvent(new UIEvent_PhysicsNodesCenterOfMassUpdated(node));
             },
             () => { return new PhysicsChainNodeConfigurationChanged(node); },
             (ICommandState cs, float f) =>
             {
                 PhysicsChainNodeConfigurationChanged commandState = cs as PhysicsChainNodeConfigurationChanged;
                 commandState.Capture();
             }, null);

            centerOfMassZ.Configure(() => { return node.configuration.CenterOfMass.z; },
             (float f) =>
             {
                 node.configuration.CenterOfMass = new Vector3(node.configuration.CenterOfMass.x, node.configuration.CenterOfMass.y, f);
                 EventsManager.Instance.SendEvent(new UIEvent_PhysicsNodesCenterOfMassUpdated(node));
             },
             () => { return new PhysicsChainNodeConfigurationChanged(node); },
             (ICommandState cs, float f) =>
             {
                 PhysicsChainNodeConfigurationChanged commandState = cs as PhysicsChainNodeConfigurationChanged;
                 commandState.Capture();
             }, null);
        }
    }

    public void RemoveNode()
    {
        // RemoveNode only raises the modal; nodes are removed when the modal runs the callback
        // passed as its third argument.
        GenericModalData data = new GenericModalData("Delete Physics Chain Node?",
			"Are you sure you want to delete this Physics Chain node? All children nodes will be deleted as well.",
            
			() =>
			{
				// The selected node goes first, followed by each descendant part that is an
				// ArticulationJoint with a PhysicsChainNode in the same chain; for node A with
				// child joint B and a non-joint part C under B, the list is [A, B].
				List<PhysicsChainNode> nodesToRemove = new List<PhysicsChainNode>();
				nodesToRemove.Add(node);

				List<Part> childParts = PartDepot.Instance.GetAllChildPartsRecursive(node.nodeJoint);
                foreach (Part childPart in childParts)
				{
					if ((childPart is ArticulationJoint) == false)
					{
						continue;
					}

					// Joints for which this chain returns no PhysicsChainNode are skipped by the
					// null check below.
					PhysicsChainNode childNode = node.parentChain.GetNodeForPart(childPart) as PhysicsChainNode;
                    if (childNode != null)
                    {
						nodesToRemove.Add(childNode);
					}
				}

				// Removal runs before the undo entry is registered, and the same list instance is
				// handed to both.
				SimulationManager.Instance.RemoveNodes(node.parentChain, nodesToRemove);

				StudioUndo.Instance.RegisterCommandState(new PhysicsChainJointsRemoved(nodesToRemove));
			});

        EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(data));
    }

}
