/*
 * Groups several single-part hierarchy moves into one undo step, together with physics chain nodes
 * that the moves remove. Every constituent command must be a PartHierarchyChangedCommandState,
 * since the loops cast each one and throw InvalidCastException otherwise.
 */
using System.Collections.Generic;

public class PartsHierarchyChangedCommandState : MultipleCommandWrapper
{
    public Dictionary<PhysicsChain, List<PhysicsChainNode>> deletedPhysicsChainNodes;

    public PartsHierarchyChangedCommandState(List<ICommandState> commandStates, Dictionary<PhysicsChain, List<PhysicsChainNode>> deletedPhysicsChainNodes) : base(commandStates, "Hierarchy")
    {
        this.deletedPhysicsChainNodes = deletedPhysicsChainNodes;
    }

    public override void Apply()
    {
        // All parent changes run before any sibling index is set, so each index is applied only
        // after every move has finished.
        foreach (PartHierarchyChangedCommandState cs in constituantCommands)
            cs.ApplyParenting();
        foreach (PartHierarchyChangedCommandState cs in constituantCommands)
            cs.ApplyIndex();

        // Apply removes the nodes from their chains directly, while Revert puts them back through
        // SimulationManager.
        foreach (var physicsChain in deletedPhysicsChainNodes.Keys)
        {
            physicsChain.RemoveNodes(deletedPhysicsChainNodes[physicsChain]);
        }
    }

    public override void Revert()
    {
        foreach (PartHierarchyChangedCommandState cs in constituantCommands)
            cs.RevertParenting();
        foreach (PartHierarchyChangedCommandState cs in constituantCommands)
            cs.RevertIndex();

        foreach (var physicsChain in deletedPhysicsChainNodes.Keys)
        {
            SimulationManager.Instance.RestoreNodes(deletedPhysicsChainNodes[physicsChain]);
        }
    }

    public override CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public override string GetName()
    {
        return "Hierarchy";
    }
}
