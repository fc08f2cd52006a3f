/*
 * Represents one joint of a PhysicsChain, pairing the ArticulationJoint with its owning chain and,
 * in Advanced mode, its own configuration. In Simple mode this configuration is null and the
 * root's configuration applies instead.
 */
using UnityEngine;
using JalveVio.Bottango.Articulation;

public class PhysicsChainNode : IPhysicsChainNode
{
    public PhysicsChain parentChain;
    public ArticulationJoint nodeJoint;

    public PhysicsChainConfiguration configuration;

    public PhysicsChainNode() { }

    public PhysicsChainNode(PhysicsChain parentChain, ArticulationJoint joint)
    {
        this.parentChain = parentChain;
        nodeJoint = joint;
    }

    public PhysicsChain GetChain()
    {
        return parentChain;
    }

    public PhysicsChainConfiguration GetChainConfiguration()
    {
        return configuration;
    }

    public Part GetPart()
    {
        return nodeJoint;
    }
}
