/*
 * Builds and maintains the mesh, colliders and highlight targets for a spherical structure part,
 * whose diameter comes from the part's Size.x and whose cut comes from its Hemisphere value.
 * Configure creates the sphere under modelParent and adds both colliders, then runs the size and
 * hemisphere updates. Each of those writes a value onto the sphere and calls UpdateMesh, so the
 * geometry is regenerated whenever either value changes. UpdateMesh also switches between the
 * sphere and box colliders and resets partColliders to hold only the active one.
 */
using System.Collections.Generic;
using UnityEngine;
using PrimitivesPro.GameObjects;
using JalveVio.Core;
using JalveVio.Bottango.Articulation;
using HighlightPlus;
using JalveVio.Bottango.ArticulationView;


public class StructureSphereView : StructureView
{
    private Sphere sphere;
    
    private SphereCollider sphereCollider;
    private BoxCollider boxCollider;

    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);

        var size = (part as Structure).Size;

        // The pivot is placed at the bottom of the sphere. The radius passed here is replaced by
        // the UpdateViewSize call below.
        sphere = Sphere.Create(size.x, 80, 0, 0, 0, PrimitivesPro.Primitives.NormalsType.Vertex, PrimitivesPro.Primitives.PivotPosition.Bottom);

        sphere.transform.SetParent(modelParent.transform, false);

        meshRenderers.Add(sphere.GetComponent<MeshRenderer>());

        // Index 0 is used, so this relies on the sphere's renderer being the first entry in
        // meshRenderers.
        meshRenderers[0].material = mat;
        meshFilter = meshRenderers[0].GetComponent<MeshFilter>();

        sphereCollider = gameObject.AddComponent<SphereCollider>();
        if(arguments.isNew)
        {
            sphereCollider.radius = 1.0f;
        }
        else
        {
            sphereCollider.radius = (part as Structure).Size.x;
        }

        // The box collider starts disabled. UpdateMesh enables it only when more than a quarter of
        // the sphere is cut away.
        boxCollider = gameObject.AddComponent<BoxCollider>();
        boxCollider.enabled = false;

        UpdateViewSize();
        UpdateViewHemishpere();
        this.highlight.SetTargets(this.transform, meshRenderers.ToArray());
        UpdateMesh();
    }

    public override void UpdateMesh()
    {
        // Once the current mesh is detached, the filter holds only the geometry generated next.
        meshFilter.sharedMesh = null;
        sphere.GenerateGeometry();
        var pivotVector = (part as Structure).GetPivotVector();
        // The model is offset by half the pivot vector, while both colliders are centred on the
        // full pivot vector.
        modelParent.transform.localPosition = pivotVector / 2;

        var newSize = new Vector3(sphere.radius * 2, sphere.radius * 2, sphere.radius * 2);

        if (newSize.x < 0)
        {
            newSize.x = 0;
        }
        if (newSize.y < 0)
        {
            newSize.y = 0;
        }
        if (newSize.z < 0)
        {
            newSize.z = 0;
        }

        // A box collider is used for deeper cuts, with its height scaled by the part that remains.
        // For example, radius 1 and hemisphere 0.5 give a box of 2 × 1 × 2.
        if (sphere.hemisphere > 0.25f)
        {
            boxCollider.enabled = true;
            boxCollider.center = pivotVector;
            boxCollider.size = new Vector3(sphere.radius * 2, sphere.radius * (1f - sphere.hemisphere) * 2, sphere.radius * 2); ;
            sphereCollider.enabled = false;
            partColliders = new List<Collider>() { boxCollider };
        }
        else
        {
            boxCollider.enabled = false;
            sphereCollider.enabled = true;
            sphereCollider.radius = sphere.radius;
            sphereCollider.center = pivotVector;
            partColliders = new List<Collider>() { sphereCollider };
        }


        Vector3 boundsSize = newSize + Vector3.one * 0.2f;
        boundsSize.y *= (1f - sphere.hemisphere);

        // The highlighted flag is saved before SetTargets and restored after it, so re-targeting
        // after a rebuild keeps the current highlight state.
        bool wasHighlighted = highlight.highlighted;
        this.highlight.SetTargets(this.transform, meshRenderers.ToArray());
        highlight.highlighted = wasHighlighted;

        base.UpdateMesh();
    }
    public void UpdateViewHemishpere()
    {
        sphere.hemisphere = (part as StructureSphere).Hemisphere;
        UpdateMesh();
    }

    public override void UpdateViewSize()
    {
        base.UpdateViewSize();
        // Size.x is treated as a diameter: Size.x 4 gives radius 2. Only this one size field is
        // read, which matches GetNumberOfSizeFields.
        sphere.radius = (part as Structure).Size.x / 2;
        UpdateMesh();
    }

    public override int GetNumberOfSizeFields()
    {
        return 1;
    }
}
