/*
 * Represents the top of a PhysicsChain, tied to a Structure, and holds the chain-wide
 * configuration in Simple mode; in Advanced mode its configuration is null. It answers the same
 * IPhysicsChainNode queries as a node, which lets GetNodeForPart return either one.
 */
using UnityEngine;
using JalveVio.Bottango.Articulation;

public class PhysicsChainRoot : IPhysicsChainNode
{
    public PhysicsChain parentChain;
    public Structure rootStructure;

    public PhysicsChainConfiguration configuration;

    public PhysicsChainRoot() { }

    public PhysicsChainRoot(PhysicsChain parentChain, Structure rootStructure) 
    { 
        this.parentChain = parentChain;
        this.rootStructure = rootStructure;
    }

    public Part GetPart()
    {
        return rootStructure;
    }

    public PhysicsChain GetChain()
    {
        return parentChain;
    }

    public PhysicsChainConfiguration GetChainConfiguration()
    {
        return configuration;
    }
}
