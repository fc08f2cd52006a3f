/*
 * Lets a physics settings edit be undone and redone by keeping two snapshots of the chain's
 * values. Apply and Revert write a snapshot back into the configuration object in place. For a
 * concrete PhysicsChainNode, they then send an event so the center of mass view refreshes.
 */
using UnityEngine;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for the physics settings of a chain root (Simple mode) or node (Advanced mode). Made
/// before the edit; Capture records the values after it. The configuration object in use at
/// construction is the one restored.
/// </summary>
public class PhysicsChainNodeConfigurationChanged : PartCommandState
{
    public IPhysicsChainNode node;
    public PhysicsChainConfiguration configuration;

    private Values oldValues;
    private Values newValues;

    public PhysicsChainNodeConfigurationChanged(IPhysicsChainNode node)
    {
        this.node = node;
        target = node.GetPart();
        configuration = node.GetChainConfiguration();
        oldValues = new Values(configuration);
        // Values is a struct, so this is a separate copy. Until Capture runs, both snapshots match
        // and IsEquivilent reports no change.
        newValues = oldValues;
    }

    public void Capture()
    {
        newValues = new Values(configuration);
    }

    public override void Apply()
    {
        Set(newValues);
    }

    public override void Revert()
    {
        Set(oldValues);
    }

    private void Set(Values values)
    {
        // A node with no configuration was snapshotted as all zeros; there is nothing to write
        // those into, so the step does nothing.
        if (configuration == null)
        {
            return;
        }
        values.WriteTo(configuration);
        // Only a PhysicsChainNode gets the center of mass event; a chain root or any other
        // IPhysicsChainNode is written silently.
        if (node is PhysicsChainNode chainNode)
        {
            EventsManager.Instance.SendEvent(new UIEvent_PhysicsNodesCenterOfMassUpdated(chainNode));
        }
    }

    public override bool IsEquivilent()
    {
        // The struct's default Equals compares every field exactly, so even a tiny float change
        // counts as an edit.
        return oldValues.Equals(newValues);
    }

    public override string GetName()
    {
        return "Physics Chain Configuration";
    }

    /// <summary>
    /// A copy of a configuration's values; the configuration itself is changed in place.
    /// </summary>
    private struct Values
    {
        public float stiffness;
        public float torque;
        public float damping;
        public float mass;
        public float friction;
        public Vector3 centerOfMass;
        public int simpleValue;

        public Values(PhysicsChainConfiguration configuration)
        {
            // Each field falls back to zero, or Vector3.zero, when there is no configuration.
            stiffness = configuration != null ? configuration.Stiffness : 0;
            torque = configuration != null ? configuration.Torque : 0;
            damping = configuration != null ? configuration.Damping : 0;
            mass = configuration != null ? configuration.Mass : 0;
            friction = configuration != null ? configuration.Friction : 0;
            centerOfMass = configuration != null ? configuration.CenterOfMass : Vector3.zero;
            simpleValue = configuration != null ? configuration.simpleValue : 0;
        }

        public void WriteTo(PhysicsChainConfiguration configuration)
        {
            configuration.Stiffness = stiffness;
            configuration.Torque = torque;
            configuration.Damping = damping;
            configuration.Mass = mass;
            configuration.Friction = friction;
            configuration.CenterOfMass = centerOfMass;
            configuration.simpleValue = simpleValue;
        }
    }
}
