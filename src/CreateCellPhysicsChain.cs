/*
 * Creation cell that starts a new physics chain. DoCreate lists the structures not yet in any
 * chain and asks the selection manager to highlight them as choices. When one is picked, it builds
 * a chain rooted at that structure with no joints, announces the chain, and registers one undo
 * entry covering both the chain creation and the change of selection.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

public class CreateCellPhysicsChain : CreateCell
{
	public override void DoCreate(bool draggedOut)
	{
		List<Structure> allParts = PartDepot.Instance.GetParts<Structure>();

		foreach(PhysicsChain physicsChain in SimulationManager.Instance.PhysicsChains)
		{
			foreach(Structure structure in physicsChain.GetAllAssociatedStructure())
			{
				// Structures already in a chain are dropped, so they cannot be offered as the root
				// of another.
				if(allParts.Contains(structure))
				{
					allParts.Remove(structure);
				}
			}
			
		}

		List<ISelectable> potentialSelections = new List<ISelectable>();

		foreach(Structure part in allParts)
		{
			potentialSelections.Add(part);
		}

		Action<ISelectable> onSelected = (ISelectable selected) =>
		{
			// A null selection ends the pick without creating anything.
			if(selected == null) 
			{
				return;
			}

			Structure firstStructure = selected as Structure;
			PhysicsChain newChain = new PhysicsChain(firstStructure, new List<ArticulationJoint>());

			EventsManager.Instance.SendEvent(new UIEvent_EndHint());
			EventsManager.Instance.SendEvent(new UIEvent_PhysicsChainCreated(newChain));

			List<ICommandState> states = new List<ICommandState>() { new PhysicsChainCreatedCommandState(newChain) };
			// Records the previous selection and the new one, which is the chosen part, so undo
			// restores both.
			PartSelectionCommandState partSelectionCommandState = new PartSelectionCommandState(SelectionUtil.CurrentSelectionToParts(), new List<Part>() { selected as Part });
			states.Add(partSelectionCommandState);
			MultipleCommandWrapper multipleCommandWrapper = new MultipleCommandWrapper(states, "Physics Chain Created");
			StudioUndo.Instance.RegisterCommandState(multipleCommandWrapper);
		};

		StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(potentialSelections, onSelected, true);

	}
}
