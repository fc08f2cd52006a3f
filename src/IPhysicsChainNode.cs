/*
 * Node exposing its part, its physics chain and the chain configuration.
 */
using JalveVio.Bottango.Articulation;
using UnityEngine;

public interface IPhysicsChainNode
{
    Part GetPart();
    PhysicsChain GetChain();
    PhysicsChainConfiguration GetChainConfiguration();
}
