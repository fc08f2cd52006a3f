/*
 * Groups an articulated hierarchy into a physics chain. It has one root tied to a Structure and a
 * list of nodes, one per ArticulationJoint. Each part is linked both ways through its
 * associatedChainRoot or associatedNode field. Lookups map a part back to its root or node, and
 * the child-node queries walk the part tree through PartHolder, stopping at the first descendant
 * that has a node. Physics settings live in PhysicsChainConfiguration objects whose owner depends
 * on the config type: Simple keeps one shared configuration on the root, Advanced gives every node
 * its own, and GetConfigurationForNode hides that choice from callers.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Bottango.Articulation;

public class PhysicsChain 
{
    public enum ConfigType
    {
        Simple,
        Advanced
    }

    public PhysicsChainRoot root;
    public List<PhysicsChainNode> nodes = new List<PhysicsChainNode>();

    public ConfigType configType;

    public PhysicsChain() { }

    /// <summary>
    /// Links parts and chain objects in both directions first, so GetNodeForPart and the parts
    /// themselves can find them. It ends with every node holding a null configuration and the root
    /// holding a fresh one at simple value 2.
    /// </summary>
    public PhysicsChain(Structure rootStructure, List<ArticulationJoint> nodeJoints)
    {
        root = new PhysicsChainRoot(this, rootStructure);
        rootStructure.associatedChainRoot = root;

        foreach (var joint in nodeJoints)
        {
            var node = new PhysicsChainNode(this, joint);
            joint.associatedNode = node;

            nodes.Add(node);
        }

        configType = ConfigType.Advanced;//set it to a different value so the switch happens the first time
        SetConfigType(ConfigType.Simple);
    }

    /// <summary>
    /// Joints that already map to the root or a node are skipped, so a joint passed twice is added
    /// once. New nodes get no configuration here.
    /// </summary>
    public void AddNodes(List<ArticulationJoint> newJoints)
    {
        foreach(var joint in newJoints)
        {
            if (GetNodeForPart(joint) == null)
            {
                var node = new PhysicsChainNode(this, joint);
                joint.associatedNode = node;

                nodes.Add(node);
            }
        }
    }

    /// <summary>
    /// Clears each joint's back-reference as well as dropping the node from the list. A node that
    /// is not in the list still has its joint's reference cleared.
    /// </summary>
    public void RemoveNodes(List<PhysicsChainNode> nodesToRemove)
    {
        foreach(var node in nodesToRemove)
        {
            node.nodeJoint.associatedNode = null;
            nodes.Remove(node);
        }
    }

    /// <summary>
    /// Matches by reference, checking the root's structure first and then nodes in list order.
    /// Returns null when the part belongs to neither.
    /// </summary>
    public IPhysicsChainNode GetNodeForPart(Part part)
    {
        if (root.rootStructure == part)
        {
            return root;
        }

        foreach(var node in nodes)
        {
            if (node.nodeJoint == part)
            {
                return node as IPhysicsChainNode;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns only the nearest descendant nodes. Take a part tree A → structure S → joint B →
    /// joint C, where B and C have nodes: the children of A are just B, because the search below S
    /// stops at B.
    /// </summary>
    public List<PhysicsChainNode> GetChildNodesOfNode(IPhysicsChainNode node)
    {
        var childChainNodes = new List<PhysicsChainNode>();

        var partHolder = new PartHolder(node.GetPart());
        foreach (var partHolderChild in partHolder.children)
        {
            childChainNodes.AddRange(GetTerminatingNodes(partHolderChild));
        }
        return childChainNodes;
    }

    /// <summary>
    /// Searches depth-first: a holder whose part has a node ends that branch; otherwise every child
    /// is searched. A subtree with no node in it contributes an empty list.
    /// </summary>
    private List<PhysicsChainNode> GetTerminatingNodes(PartHolder holder)
    {
        var terminatingNodes = new List<PhysicsChainNode>();

        var node = GetNodeForPart(holder.part);
        if (node != null)
        {
            if (node is PhysicsChainNode)
            {
                terminatingNodes.Add(node as PhysicsChainNode);
            }
            else
            {
                //this should never happen, the root node should be at the very top
                //so we should never be asking for child nodes of another root node
            }
        }
        else 
        {
            foreach(var partHolderChild in holder.children)
            {
                terminatingNodes.AddRange(GetTerminatingNodes(partHolderChild));
            }
        }

        return terminatingNodes;
    }

    /// <summary>
    /// Collects topPart and its descendants, leaving out any ArticulationJoint child and everything
    /// below it. topPart itself is kept even when it is a joint, which GetAllAssociatedStructure
    /// relies on when it passes each node's joint.
    /// </summary>
    public List<Part> GetModelParts(Part topPart)
    {
        var modelParts = new List<Part>();

        modelParts.Add(topPart);

        var holder = new PartHolder(topPart);
        foreach(var child in holder.children)
        {
            if (!(child.part is ArticulationJoint))
            {
                modelParts.AddRange(GetModelParts(child.part));
            }
        }

        return modelParts;
    }

    /// <summary>
    /// In Simple mode every node gets the root's single configuration, so an edit made through it
    /// applies to the whole chain.
    /// </summary>
    public PhysicsChainConfiguration GetConfigurationForNode(PhysicsChainNode node)
    {
        switch (configType) 
        {
            case ConfigType.Simple:
                return root.configuration;
            default:
            case ConfigType.Advanced:
                return node.configuration;
        }
    }

    /// <summary>
    /// Each switch builds fresh configurations at simple value 2, so values set under the previous
    /// type are discarded. Setting the current type again does nothing.
    /// </summary>
    public void SetConfigType(ConfigType configType)
    {
        if (this.configType == configType)
        {
            return;
        }
        this.configType = configType;

        switch(configType)
        {   
            default:
            case ConfigType.Simple:

                foreach(var node in nodes)
                {
                    node.configuration = null;
                }

                var config = new PhysicsChainConfiguration();
                config.SetConfigForSimpleValue(2);
                root.configuration = config;

                break;

            case ConfigType.Advanced:
                root.configuration = null;

                foreach (var node in nodes)
                {
                    var config2 = new PhysicsChainConfiguration();
                    config2.SetConfigForSimpleValue(2);
                    node.configuration = config2;
                }

                break;
        }
    }

    /// <summary>
    /// For the root, only the root structure itself is added. For each node, the Structures between
    /// its joint and the next joints below it are added.
    /// </summary>
    public List<Structure> GetAllAssociatedStructure()
    {
        List<Structure> structures = new List<Structure>();

        structures.Add(root.rootStructure);

        foreach(var node in nodes)
        {
            var modelParts = GetModelParts(node.nodeJoint);
            foreach(var modelPart in  modelParts)
            {
                if (modelPart is Structure)
                {
                    structures.Add(modelPart as Structure);
                }
            }
        }

        return structures;
    }
}
