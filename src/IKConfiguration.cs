/*
 * Drives the settings panel for one IK chain. Configure casts the given part to IKChain, fills the
 * root and tip name fields and the status message, registers the panel for events and sets the
 * match-rotation toggle from the chain. SetRoot and SetTip each start a pick-in-scene interaction
 * with a hint. They offer only joints or structures that no chain uses yet, then write the pick
 * into the chain, refresh the panel and record an undo entry. HandleEvent refreshes the panel
 * after reparenting, and after undo stack changes that involve root, tip or match-rotation
 * commands and are not a Revert. Configure must run before any other member, since they all read
 * chain.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Bottango;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

public class IKConfiguration : BaseMenu
{
	[SerializeField] private TextMeshProUGUI rootJointName;
	[SerializeField] private TextMeshProUGUI tipJointName;
	[SerializeField] private GameObject rootNameParent;
	[SerializeField] private GameObject tipNameParent;
	[SerializeField] private GameObject noRootNameParent;
	[SerializeField] private GameObject noTipNameParent;
	[SerializeField] private GameObject errorImage;
	[SerializeField] private GameObject okImage;
	[SerializeField] private TextMeshProUGUI statusText;
	[SerializeField] private JalveVioToggle matchRotToggle;

	/// <summary>
	/// Assigned only in Configure; every other member reads it.
	/// </summary>
	private IKChain chain;

    public void Configure(Part part)
    {
		chain = part as IKChain;
		UpdateNameFields();
		UpdateStatusText();
        EventsManager.Instance.RegisterResponder(this);
		matchRotToggle.SetState(chain.matchTargetRotation, false);
	}


    public override void OnDestroy()
    {
        base.OnDestroy();
        // Undoes the registration made in Configure. It is skipped when the events manager
        // instance no longer exists at destroy time.
        if (EventsManager.Instance!=null)
        {
			EventsManager.Instance.RegisterResponder(this, false);
		}
    }

    public override void HandleEvent(BaseEvent baseEvent)
	{
		base.HandleEvent(baseEvent);
		// Reparenting can change whether the chain is valid, for example whether the tip still
		// sits under the root, but not which root and tip are set, so only the status is
		// refreshed.
		if(baseEvent is UIEvent_PartReparented)
		{
			UpdateStatusText();
		}
		if (baseEvent is UIEvent_UndoStackChanged undoEvent)
		{
			// The check matches a command state that is one of these types or contains one, so
			// grouped commands also trigger the refresh.
			if (StudioUndo.CommandStateIsOrContainsType<IKRootJointCommandState>(undoEvent.commandState) || StudioUndo.CommandStateIsOrContainsType<IKTipStructureCommandState>(undoEvent.commandState))
			{
				if (undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Revert)
				{
					UpdateStatusText();
					UpdateNameFields();
				}
			}
			if (StudioUndo.CommandStateIsOrContainsType<IKMatchRotationCommandState>(undoEvent.commandState))
			{
				if (undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Revert)
				{
					// Reads the flag back from the chain rather than from the command, so the
					// toggle shows whatever value the undo stack change left.
					matchRotToggle.SetState(chain.matchTargetRotation, true);
				}
			}
		}
	}

	public void SetRoot()
	{
		// Starts from every joint and removes the joints of every chain, this one included. For
		// example, with joints A, B and C and this chain using A to B, only C is offered. The loop
		// variable named chain hides the field only inside the loop; the lambda below uses the
		// field.
		List<ArticulationJoint> allJoints = PartDepot.Instance.GetParts<ArticulationJoint>();
		List<IKChain> chains = PartDepot.Instance.GetParts<IKChain>();
		foreach (var chain in chains)
		{
			foreach (var joint in chain.GetAllJointsFromRootToTip())
			{
				if(allJoints.Contains(joint))
				{
					allJoints.Remove(joint);
				}
			}
		}

		List<ISelectable> selectables = new List<ISelectable>();
		foreach (var joint in allJoints)
		{
			selectables.Add(joint);
		}

		// A null selection ends the hint and changes nothing. Otherwise the old root is captured
		// before it is overwritten, so the undo entry holds both values.
		System.Action<ISelectable> OnIndication = (ISelectable selected) =>
		{
			EventsManager.Instance.SendEvent(new UIEvent_EndHint());
			if (selected == null)
			{
				return;
			}
			else
			{
				ArticulationJoint oldRoot = chain.rootJoint;
				chain.rootJoint = selected as ArticulationJoint;
				UpdateNameFields();
				UpdateStatusText();
				StudioUndo.Instance.RegisterCommandState(new IKRootJointCommandState(chain, oldRoot, chain.rootJoint));
			}
		};

		// Wired to the hint's Cancel button. It ends the scene pick that BeginIndication starts
		// below.
		System.Action OnCancel = () =>
		{
			StudioSelectionManager.Instance.PartSelectionSet.CancelIndication(true);
		};

		StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(selectables, OnIndication, false);

		HintData hintData = new HintData("Select the root joint for the IK chain.","Select the joint that is the base of the IK chain.", "Cancel", OnCancel);

		EventsManager.Instance.SendEvent(new UIEvent_ShowHint(hintData));
	}

	public void SetTip()
	{
		// Same filtering as SetRoot, applied to structures. Any structure already inside some
		// chain between root and tip is not offered.
		List<Structure> allStructures = PartDepot.Instance.GetParts<Structure>();
		List<IKChain> chains = PartDepot.Instance.GetParts<IKChain>();
		foreach (var chain in chains)
		{
			foreach (var structure in chain.GetAllInternalStructuresFromRootToTip())
			{
				if (allStructures.Contains(structure))
				{
					allStructures.Remove(structure);
				}
			}
		}

		List<ISelectable> selectables = new List<ISelectable>();
		foreach (var structure in allStructures)
		{
			selectables.Add(structure);
		}

		System.Action<ISelectable> OnIndication = (ISelectable selected) =>
		{
			EventsManager.Instance.SendEvent(new UIEvent_EndHint());
			if (selected == null)
			{
				return;
			}
			else
			{
				// The previous tip is captured before assignment so the undo entry can restore it.
				Structure oldTip = chain.TipPoint;
				chain.TipPoint = selected as Structure;
				UpdateNameFields();
				UpdateStatusText();
				StudioUndo.Instance.RegisterCommandState(new IKTipStructureCommandState(chain, oldTip, chain.TipPoint));
			}
		};

		System.Action OnCancel = () =>
		{
			StudioSelectionManager.Instance.PartSelectionSet.CancelIndication(true);
		};

		StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(selectables, OnIndication, false);

		HintData hintData = new HintData("Select the tip structure for the IK chain.", "Select the structure that is the tip of the IK chain. This structure will try and point at the IK target.", "Cancel", OnCancel);

		EventsManager.Instance.SendEvent(new UIEvent_ShowHint(hintData));
	}

	/// <summary>
	/// Each end of the chain shows either its name row or its placeholder row, never both.
	/// </summary>
	private void UpdateNameFields()
	{
		if(chain.rootJoint == null)
		{
			rootNameParent.SetActive(false);
			noRootNameParent.SetActive(true);
		}
		else
		{
			rootNameParent.SetActive(true);
			noRootNameParent.SetActive(false);
			rootJointName.text = chain.rootJoint.Name;
		}
		if (chain.TipPoint == null)
		{
			tipNameParent.SetActive(false);
			noTipNameParent.SetActive(true);
		}
		else
		{
			tipNameParent.SetActive(true);
			noTipNameParent.SetActive(false);
			tipJointName.text = chain.TipPoint.Name;
		}
	}

	/// <summary>
	/// Maps the chain's validation result to the ok or error image and a message. The switch has no
	/// default branch, so a result not listed here leaves the previous images and text in place.
	/// </summary>
	private void UpdateStatusText()
	{
		switch (chain.ValidateChain())
		{
			case IKChain.ErrorState.None:
				okImage.gameObject.SetActive(true);
				errorImage.gameObject.SetActive(false);
				statusText.text = "This IK chain is ready to use.";
				break;			
			
			case IKChain.ErrorState.jointsShareMotor:
				okImage.gameObject.SetActive(false);
				errorImage.gameObject.SetActive(true);
				statusText.text = "No joint can share a motor with another joint in the chain.";
				break;			
			
			case IKChain.ErrorState.missingRefs:
				okImage.gameObject.SetActive(false);
				errorImage.gameObject.SetActive(true);
				statusText.text = "Select the root joint and tip structure of the IK chain.";
				break;			
			
			case IKChain.ErrorState.TipPointNotChidOfRoot:
				okImage.gameObject.SetActive(false);
				errorImage.gameObject.SetActive(true);
				statusText.text = "The tip structure of an IK chain must be have the root joint as one of it's parents.";
				break;			
			
			case IKChain.ErrorState.targetChildOfChain:
				okImage.gameObject.SetActive(false);
				errorImage.gameObject.SetActive(true);
				statusText.text = "The IK chain cannot be a child of any part of the chain.";
				break;
			
			case IKChain.ErrorState.overlapsWithAnotherChain:
				okImage.gameObject.SetActive(false);
				errorImage.gameObject.SetActive(true);
				statusText.text = "The IK chain contains some of the same joints as another chain.";
				break;

			case IKChain.ErrorState.rangeTooWide:
				okImage.gameObject.SetActive(false);
				errorImage.gameObject.SetActive(true);
				statusText.text = "The IK chain contains some joints with a total angle > 360.";
				break;
		}
	}

	/// <summary>
	/// The undo entry records the opposite of matchRot as the previous value; it does not read the
	/// chain before the assignment.
	/// </summary>
	public void SetMatchRot(bool matchRot)
	{
		chain.matchTargetRotation = matchRot;
		EventsManager.Instance.SendEvent(new UIEvent_IKMatchRotationChanged(chain, matchRot));
		StudioUndo.Instance.RegisterCommandState(new IKMatchRotationCommandState(chain, !matchRot, matchRot));
	}
}
