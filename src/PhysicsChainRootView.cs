using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The simulated copy of a chain's root structure: an immovable body that follows the animated
/// structure, so the chain hangs from where the model is.
/// </summary>
public class PhysicsChainRootView
{
    public PhysicsChainRoot root;
    public ArticulationBody body;
    private List<MeshRenderer> renderers;

    public PhysicsChainRootView(PhysicsChainRoot root, ArticulationBody body, List<MeshRenderer> renderers)
    {
        this.root = root;
        this.body = body;
        this.renderers = renderers ?? new List<MeshRenderer>();
        body.immovable = true;
        PhysicsChainConfiguration configuration = root.GetChainConfiguration();
        if (configuration != null)
        {
            body.mass = configuration.Mass;
        }
    }

    public void Update()
    {
        if (root.rootStructure == null || root.rootStructure.partView == null)
        {
            return;
        }
        body.transform.position = root.rootStructure.partView.transform.position;
        body.transform.rotation = root.rootStructure.partView.transform.rotation;
    }
}
