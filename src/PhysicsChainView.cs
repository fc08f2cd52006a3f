using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using UnityEngine;

/// <summary>
/// Builds a physics-only copy of one chain: a root object from the prefab plus one ArticulationBody
/// per node, nested to match the chain's parent/child order, with convex mesh colliders rebuilt
/// from the part models.
/// </summary>
public class PhysicsChainView {
    /// <summary>
    /// All sim objects and their renderers go on this layer so they stay out of raycasts and
    /// selection in the scene.
    /// </summary>
    const int PHYS_LAYER = 11;
    public PhysicsChain chain;
    public ArticulationBody rootNodeBody;

    PhysicsChainRootView rootView;
    public Dictionary<PhysicsChainNode, ArticulationBody> nodeBodies = new Dictionary<PhysicsChainNode, ArticulationBody>();
    List<PhysicsChainNodeView> nodeViews = new List<PhysicsChainNodeView>();

    /// <summary>
    /// Filled by InstatiateNodeModel only when a node has model parts, so a node without any has no
    /// entry here.
    /// </summary>
    Dictionary<IPhysicsChainNode, List<MeshRenderer>> nodesToRenderersForView = new Dictionary<IPhysicsChainNode, List<MeshRenderer>>();

    public PhysicsChainView(PhysicsChain chain, GameObject rootObjectPrefab, Material simMaterial, Gradient simGradient) {
        this.chain = chain;

        GameObject rootObject = UnityEngine.Object.Instantiate(rootObjectPrefab);
        rootObject.layer = PHYS_LAYER;
        rootObject.name = chain.root.rootStructure.Name + "_Sim";

        rootObject.transform.position = chain.root.rootStructure.partView.transform.position;
        rootObject.transform.rotation = chain.root.rootStructure.partView.transform.rotation;

        // The model must be built before the root view is made, because the renderer list is read
        // from nodesToRenderersForView just below.
        InstatiateNodeModel(rootObject, chain.root, simMaterial, simGradient);

        // The body is disabled while the object is inactive and then reactivated, so the
        // articulation starts switched off until SetSim turns it on.
        rootObject.SetActive(false);

        rootNodeBody = rootObject.GetComponent<ArticulationBody>();
        rootNodeBody.enabled = false;

        rootObject.SetActive(true);

        // A root with no model parts has no stored renderer list, so it is given an empty one.
        rootView = new PhysicsChainRootView(chain.root, rootNodeBody, nodesToRenderersForView.TryGetValue(chain.root, out List<MeshRenderer> rootRenderers) ? rootRenderers : new List<MeshRenderer>());

        foreach (PhysicsChainNode childNode in chain.GetChildNodesOfNode(chain.root)) {
            InstantiateChainSimNode(rootObject, childNode, simMaterial, simGradient);
        }
    }

    private void InstantiateChainSimNode(GameObject parent, PhysicsChainNode node, Material simMaterial, Gradient simGradient) {
        GameObject chainNodeObject = new GameObject();
        chainNodeObject.layer = PHYS_LAYER;
        chainNodeObject.name = node.nodeJoint.Name + "_Sim";

        chainNodeObject.transform.position = node.nodeJoint.partView.transform.position;
        chainNodeObject.transform.rotation = node.nodeJoint.partView.transform.rotation;

        // Parenting keeps the world pose taken from the joint's part, so each node starts where
        // the animated model is.
        chainNodeObject.transform.SetParent(parent.transform, true);

        // Being a child of another ArticulationBody is what links this body into the parent's
        // articulation; creating children before their parent object would break that nesting.
        ArticulationBody body = chainNodeObject.AddComponent<ArticulationBody>();
        body.enabled = false;

        // Recorded before the model is built so SetSim and SetPlayback reach every node, including
        // ones without renderers.
        nodeBodies[node] = body;
        InstatiateNodeModel(chainNodeObject, node, simMaterial, simGradient);

        // Same as the root: a node with no model parts has no renderer entry, so it is given an
        // empty list.
        nodeViews.Add(new PhysicsChainNodeView(node, body, simGradient, nodesToRenderersForView.TryGetValue(node, out List<MeshRenderer> nodeRenderers) ? nodeRenderers : new List<MeshRenderer>(), node.parentChain.GetConfigurationForNode(node)));

        // Depth-first recursion; each child is parented under this node's object.
        foreach (PhysicsChainNode childNode in node.parentChain.GetChildNodesOfNode(node)) {
            InstantiateChainSimNode(chainNodeObject, childNode, simMaterial, simGradient);
        }
    }

    /// <summary>
    /// Copies each part's model under a holder, swaps in the sim material, strips colliders, and
    /// adds one convex MeshCollider per Structure mesh, with vertices expressed in the spawned
    /// object's local space.
    /// </summary>
    private void InstatiateNodeModel(GameObject spawnedObject, IPhysicsChainNode node, Material simMaterial, Gradient simGradient) {
        List<Part> modelParts = node.GetChain().GetModelParts(node.GetPart());
        if(modelParts.Count > 0) {
            //create a holder transform for the model we'll instantiate
            GameObject modelHolder = new GameObject("Node Model Holder");
            modelHolder.transform.SetParent(spawnedObject.transform);
            modelHolder.transform.localPosition = Vector3.zero;
            modelHolder.transform.localRotation = Quaternion.identity;

            List<MeshRenderer> renderers = new List<MeshRenderer>();

            //go over each of the children, instantiate a copy, setting the material, and cleaning them up
            foreach (Part currentPart in modelParts) {
                List<MeshFilter> meshFilters = new List<MeshFilter>();

                //instantiate the copy
                GameObject currentModelHolder = UnityEngine.Object.Instantiate(currentPart.partView.modelParent, modelHolder.transform, true);
                currentModelHolder.name = currentPart.Name + " model parent clone";
                //go over each child in the current model holder to cleanup anything unneccesary
                foreach (Transform child in currentModelHolder.GetComponentsInChildren<Transform>().ToList()) {
                    if (child.gameObject != currentModelHolder) {
                        // Flattens the copy so every child sits directly under the clone, keeping
                        // its world pose.
                        child.SetParent(currentModelHolder.transform, true);

                        //only store the mesh filters of structures, not models
                        MeshFilter meshFilter = child.gameObject.GetComponent<MeshFilter>();
                        if (meshFilter != null && currentPart is Structure) {
                            meshFilters.Add(meshFilter);
                        }

                        MeshRenderer meshRenderer = child.gameObject.GetComponent<MeshRenderer>();
                        if (meshRenderer != null) {
                            //set the material to our simulation material
                            meshRenderer.material = simMaterial;

                            //store the material renderer so we can update it's color in the sim 
                            renderers.Add(meshRenderer);

                            //and move to our layer so it doesn't break raycats and block selections                        
                            child.gameObject.layer = PHYS_LAYER;
                        }

                        //destroy any collider, since we have colliders on a seperate holder object
                        Collider collider = child.gameObject.GetComponent<Collider>();
                        if (collider != null) {
                            UnityEngine.Object.Destroy(collider);
                        }
                    }
                }

                foreach (MeshFilter meshFilter in meshFilters) {
                    //copy our mesh
                    Mesh reinterpretedMesh = new Mesh();
                    reinterpretedMesh.vertices = meshFilter.mesh.vertices;
                    reinterpretedMesh.triangles = meshFilter.mesh.triangles;
                    reinterpretedMesh.normals = meshFilter.mesh.normals;
                    reinterpretedMesh.uv = meshFilter.mesh.uv;

                    //get all our verts, which we'll modify below
                    Vector3[] verts = reinterpretedMesh.vertices;

                    //use Unity's Mesh positions for out Mesh Collider
                    //     but Rotation and scale are actually done in GameObject-transform space

                    //scale the mesh's verts by the its scale for custom models
                    if (currentPart is CustomModel) {
                        // Only custom models get their lossy scale baked into the vertices; other
                        // parts keep the mesh's unscaled positions.
                        for (int i = 0; i < verts.Length; i++) {
                            verts[i] = Vector3.Scale(verts[i], meshFilter.gameObject.transform.lossyScale);
                        }
                    }

                    //transform vert rotation by world to local rotation (overkill)
                    for (int i = 0; i < verts.Length; i++) {
                        // Rotates from the mesh object's orientation into the spawned object's
                        // frame, e.g. a mesh turned 90° on Y under an unrotated parent ends up
                        // with its vertices turned 90° on Y.
                        verts[i] = Quaternion.Inverse(spawnedObject.transform.rotation) * meshFilter.gameObject.transform.rotation * verts[i];
                    }

                    //move from realtive to scene point to relative to mesh point
                    for (int i = 0; i < verts.Length; i++) {
                        // Offsets by the mesh origin's position in the spawned object's space, so
                        // the collider sits where the visible mesh is.
                        verts[i] += spawnedObject.transform.InverseTransformPoint(meshFilter.gameObject.transform.position);
                    }

                    //apply to our new mesh filter ob ject
                    reinterpretedMesh.vertices = verts;

                    //trun on a MeshCollider for our object, specifying it's convex and using the mesh we just made
                    MeshCollider collider = spawnedObject.AddComponent<MeshCollider>();
                    // Convex is needed for a collider on an ArticulationBody to take part in
                    // dynamic collisions.
                    collider.convex = true;
                    collider.sharedMesh = reinterpretedMesh;
                }
            }
            // Add throws if the same node is built twice, so each node must be built only once per
            // view.
            nodesToRenderersForView.Add(node, renderers);
        }
    }

    internal void UnHide() {
        rootNodeBody.gameObject.SetActive(true);
    }

    internal void Hide() {
        rootNodeBody.gameObject.SetActive(false);
    }

    /// <summary>
    /// Turns on physics for the whole chain; SetPlayback turns it back off so recorded poses can be
    /// shown without the solver moving them.
    /// </summary>
    public void SetSim() {
        rootNodeBody.enabled = true;
        foreach (PhysicsChainNode node in nodeBodies.Keys) {
            nodeBodies[node].enabled = true;
        }
    }

    public void SetPlayback() {
        rootNodeBody.enabled = false;
        foreach (PhysicsChainNode node in nodeBodies.Keys) {
            nodeBodies[node].enabled = false;
        }
    }

    public void Update() {
        rootView.Update();
        foreach (PhysicsChainNodeView nodeView in nodeViews) {
            nodeView.Update();
        }
    }

    public void Capture(long playtimeInMs) {
        foreach (PhysicsChainNodeView nodeView in nodeViews) {
            nodeView.Capture(playtimeInMs);
        }
    }

    public void ExpressPlaytime(float playtime) {       
        foreach (PhysicsChainNodeView nodeView in nodeViews) {
            nodeView.ExpressPlaytime(playtime);
        }
    }

    /// <summary>
    /// Destroying the root takes all node objects with it, since they are parented under it.
    /// </summary>
    public void Destroy() {
        UnityEngine.Object.Destroy(rootNodeBody.gameObject);
    }

    public PhysicsChainNodeView GetNodeViewForArticulationJoint(ArticulationJoint joint) {
        foreach (PhysicsChainNodeView nodeView in nodeViews) {
            if (nodeView.node.nodeJoint == joint) {
                return nodeView;
            }
        }
        return null;
    }

    public void SetViewSimOnly() {
        foreach (PhysicsChainNodeView nodeView in nodeViews) {
            nodeView.SetViewSimOnly();
        }
    }

    public void SetShowDivergence() {
        foreach (PhysicsChainNodeView nodeView in nodeViews) {
            nodeView.SetShowDivergence();
        }
    }
}
