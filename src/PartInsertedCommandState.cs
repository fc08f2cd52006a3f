/*
 * Wraps a part's creation, its reparenting steps and a selection change into one undo step named
 * "Part Inserted". The three are also kept in their own fields, so Apply and Revert run them in a
 * fixed order of their own.
 */
using System.Collections.Generic;

public class PartInsertedCommandState : MultipleCommandWrapper
{
    private PartCreatedCommandState createdCommandState;
    private PartSelectionCommandState selectionCommandState;
    private List<PartHierarchyChangedCommandState> hierarchyChangedCommandStates = new List<PartHierarchyChangedCommandState>();

    public PartInsertedCommandState(PartCreatedCommandState createdCommandState, PartSelectionCommandState selectionCommandState, List<PartHierarchyChangedCommandState> hierarchyChangedCommandStates, List<ICommandState> commandStates) : base(commandStates, "Part Inserted")
    {
        this.createdCommandState = createdCommandState;
        this.selectionCommandState = selectionCommandState;
        this.hierarchyChangedCommandStates = hierarchyChangedCommandStates;
    }

    public override void Apply()
    {
        // Creation runs first, then every hierarchy move, and selection runs last.
        createdCommandState.Apply();

        foreach (var hc in hierarchyChangedCommandStates)
        {
            hc.Apply();
        }

        selectionCommandState.Apply();
    }

    public override void Revert()
    {
        // Revert undoes the hierarchy moves first, then the creation, then the selection.
        foreach (var hc in hierarchyChangedCommandStates)
        {
            hc.Revert();
        }
        
        createdCommandState.Revert();
        selectionCommandState.Revert();
    }
}
