using System.Collections.Generic;

/// <summary>
/// Undo step for joints added to physics chains, as the nodes made for them. Made after the add.
/// </summary>
public class PhysicsChainJointsAdded : PartCommandState
{
    public List<PhysicsChainNode> nodes;

    public PhysicsChainJointsAdded(List<PhysicsChainNode> nodes)
    {
        this.nodes = nodes ?? new List<PhysicsChainNode>();
        target = this.nodes.Count > 0 ? this.nodes[0].nodeJoint : null;
    }

    public override void Apply()
    {
        SimulationManager.Instance.RestoreNodes(nodes);
    }

    public override void Revert()
    {
        PhysicsChainJointsRemoved.RemoveNodes(nodes);
    }

    public override bool IsEquivilent()
    {
        return nodes.Count == 0;
    }

    public override string GetName()
    {
        return "Physics Chain Joints Added";
    }
}
