using System.Collections.Generic;

/// <summary>
/// Undo step for nodes removed from physics chains. Made after the removal; undo links the same
/// node objects back to their joints and chains.
/// </summary>
public class PhysicsChainJointsRemoved : PartCommandState
{
    public List<PhysicsChainNode> nodes;

    public PhysicsChainJointsRemoved(List<PhysicsChainNode> nodes)
    {
        this.nodes = nodes ?? new List<PhysicsChainNode>();
        target = this.nodes.Count > 0 ? this.nodes[0].nodeJoint : null;
    }

    public override void Apply()
    {
        RemoveNodes(nodes);
    }

    public override void Revert()
    {
        SimulationManager.Instance.RestoreNodes(nodes);
    }

    /// <summary>
    /// Removes the nodes chain by chain, so each chain reports its own removal.
    /// </summary>
    public static void RemoveNodes(List<PhysicsChainNode> nodes)
    {
        Dictionary<PhysicsChain, List<PhysicsChainNode>> nodesByChain = new Dictionary<PhysicsChain, List<PhysicsChainNode>>();
        foreach (PhysicsChainNode node in nodes)
        {
            if (!nodesByChain.ContainsKey(node.parentChain))
            {
                nodesByChain.Add(node.parentChain, new List<PhysicsChainNode>());
            }
            nodesByChain[node.parentChain].Add(node);
        }

        foreach (KeyValuePair<PhysicsChain, List<PhysicsChainNode>> entry in nodesByChain)
        {
            SimulationManager.Instance.RemoveNodes(entry.Key, entry.Value);
        }
    }

    public override bool IsEquivilent()
    {
        return nodes.Count == 0;
    }

    public override string GetName()
    {
        return "Physics Chain Joints Removed";
    }
}
