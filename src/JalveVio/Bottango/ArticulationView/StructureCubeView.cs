/*
 * Shows a Structure part as a rounded box mesh with a matching BoxCollider. Configure builds the
 * box from half the part size. UpdateMesh regenerates the geometry, offsets the model by the
 * StructureCube pivot, sizes the collider to the full box and re-targets the highlight.
 * UpdateViewSize copies new half extents into the box and runs UpdateMesh again. Configure must
 * run first, since the other methods use the box and collider it creates.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using PrimitivesPro.GameObjects;
using PrimitivesPro.Primitives;

namespace JalveVio.Bottango.ArticulationView
{
    public class StructureCubeView : StructureView
    {
        private RoundedCube box;
        BoxCollider boxCollider;

        public override void Configure(PartSpawnArguments arguments)
        {
            base.Configure(arguments);

            Vector3 halfSize = ((Structure)part).Size;
            halfSize *= 0.5f;

            // The box takes half extents, which is why UpdateMesh doubles width, height and length
            // to size the collider.
            box = RoundedCube.Create(halfSize.x, halfSize.y, halfSize.z, 
                2, 0.01f, NormalsType.Split, PivotPosition.Center);
            box.transform.SetParent(modelParent.transform, false);
            meshRenderers.Add(box.GetComponent<MeshRenderer>());
            meshRenderers[0].material = mat;

            meshFilter = meshRenderers[0].GetComponent<MeshFilter>();

            boxCollider = gameObject.AddComponent<BoxCollider>();
            // New parts start with a unit collider, but the UpdateMesh call at the end of
            // Configure resizes it from the box in both cases.
            if (arguments.isNew)
            {
                boxCollider.size = Vector3.one;
            }
            else
            {
                boxCollider.size = ((Structure)part).Size;
            }
            
            partColliders = new List<Collider>() { boxCollider };
            highlight.SetTargets(transform, meshRenderers.ToArray());
            UpdateMesh();
        }

        public override void UpdateMesh()
        {
            //mesh
            meshFilter.sharedMesh = null;
            box.GenerateGeometry();

            //model parent offset
            Vector3 pivot = ((StructureCube)part).GetPivotVector();
            modelParent.transform.localPosition = pivot;
            
            //collider 
            Vector3 desiredSize = new Vector3(box.width, box.height, box.length);
            // Example: a part Size of (2,1,4) gives half extents (1,0.5,2) and a collider of
            // (2,1,4); any negative component is clamped to 0.
            desiredSize *= 2;
            if (desiredSize.x < 0)
                desiredSize.x = 0;
            if (desiredSize.y < 0)
                desiredSize.y = 0;
            if (desiredSize.z < 0)
                desiredSize.z = 0;
            boxCollider.size = desiredSize;
            // The collider center uses the same pivot as modelParent, so collider and model stay
            // aligned.
            boxCollider.center = pivot;

            //reassign highlight targets
            bool wasHighlighted = highlight.highlighted;
            highlight.SetTargets(transform, meshRenderers.ToArray());
            highlight.highlighted = wasHighlighted;
            base.UpdateMesh();
        }

        public override void UpdateViewSize()
        {
            base.UpdateViewSize();

            Vector3 halfSize = ((Structure)part).Size;
            halfSize *= 0.5f;

            box.width = halfSize.x;
            box.height = halfSize.y;
            box.length = halfSize.z;
            UpdateMesh();
        }

    }
}
