/*
 * Holds the studio's part selection before and after a change. Apply and Revert turn one list into
 * selectables and set it as the whole selection. The record reports that it does not affect save
 * state. Its domain depends on the undo system's current domain.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class PartSelectionCommandState : PartCommandState
{
    public List<Part> startingSelectedParts;
    public List<Part> endingSelectedParts;

    public override void Apply() {
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(SelectionUtil.PartsToSelectables(endingSelectedParts));
    }

    public override void Revert()
    {
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(SelectionUtil.PartsToSelectables(startingSelectedParts));
    }

    public PartSelectionCommandState(List<Part> startingSelectedParts, List<Part> endingSelectedParts)
    {
        this.startingSelectedParts = startingSelectedParts;
        this.endingSelectedParts = endingSelectedParts;
    }

	public override bool IsEquivilent()
	{

        // The comparison ignores order. First the counts must match, then every starting part must
        // appear in the ending list. For example, [A,B] against [B,A] is equal. [A,A] against
        // [A,B] is also equal, because only membership is checked.
        if (startingSelectedParts.Count != endingSelectedParts.Count)
        {
            return false;
        }

        foreach (Part part in startingSelectedParts)
        {
            if (!endingSelectedParts.Contains(part))
            {
                return false;
            }
        }

        return true;
    }

    public override CommandStateDomain GetDomain()
    {
        // When the current domain is Any or Animate, the selection is filed under Any. Otherwise
        // it is filed under Configure.
        if(StudioUndo.Instance.currentDomain == CommandStateDomain.Any
            || StudioUndo.Instance.currentDomain == CommandStateDomain.Animate) {
            return CommandStateDomain.Any;
        }
        return CommandStateDomain.Configure;
    }

    public override string GetName()
    {
        return "Selection";
    }

    public override bool EffectsSaveState()
    {
        return false;
    }
}
