/*
 * Builds a cylinder view from a super-ellipsoid primitive and fits a capsule collider to it.
 * Configure creates the shape from half the part's size, registers its renderer with the material
 * and highlight, adds the collider, then calls UpdateMesh. UpdateViewSize pushes new half sizes
 * into the primitive. UpdateMesh then regenerates the geometry, offsets the model by the pivot,
 * refits the collider and reapplies the highlight targets.
 */
using HighlightPlus;
using PrimitivesPro.GameObjects;
using PrimitivesPro.Primitives;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using UnityEngine;

namespace JalveVio.Bottango.Articulation {
    public class StructureCylinderView : StructureView {

        SuperEllipsoid cylinder;
        CapsuleCollider capsuelCollider;
        
        public override void Configure(PartSpawnArguments arguments) {
            base.Configure(arguments);

            Vector3 size = (part as Structure).Size;
            size *= 0.5f;

            // Width and length both take the half x size, so the cross-section is round and Size.z
            // is not used.
            cylinder = SuperEllipsoid.Create(size.x, size.y, size.x, 40, 0.01f, 1f);
            cylinder.transform.SetParent(modelParent.transform, false);
            meshRenderers.Add(cylinder.GetComponent<MeshRenderer>());
            meshRenderers[0].material = mat;

            meshFilter = meshRenderers[0].GetComponent<MeshFilter>();


            capsuelCollider = gameObject.AddComponent<CapsuleCollider>();
            // New parts get collider values that match unit size, and restored parts use their
            // stored size; UpdateMesh below sets the collider again from the primitive.
            if( arguments.isNew) {
                capsuelCollider.radius = 0.5f; 
                capsuelCollider.height = 1f;
            }
            else {
                capsuelCollider.radius = size.x;
                capsuelCollider.height = size.y * 2f;
            }

            partColliders = new List<Collider>() { capsuelCollider };


            highlight.SetTargets(transform, meshRenderers.ToArray());

            UpdateMesh();
        }

        public override void UpdateMesh() {

            meshFilter.sharedMesh = null;
            cylinder.GenerateGeometry();
            Vector3 pivotPos = (part as Structure).GetPivotVector();

            modelParent.transform.localPosition = pivotPos;


            Vector3 size = new Vector3(cylinder.width * 2f, cylinder.height, cylinder.width * 2f);
            size.x = size.x >= 0 ? size.x : 0;
            size.y = size.y >= 0 ? size.y : 0;
            size.z = size.z >= 0 ? size.z : 0;

            // For Size (2, 4), the half sizes 1 and 2 give radius 1 and height 4. The centre
            // follows the pivot offset so the collider stays on the shifted model.
            capsuelCollider.radius = cylinder.width;
            capsuelCollider.height = cylinder.height * 2f;
            capsuelCollider.center = pivotPos;


            // The highlighted flag is saved and reassigned around SetTargets so that refreshing
            // the targets keeps the current highlight state.
            bool isHighlighted = highlight.highlighted;
            highlight.SetTargets(transform, meshRenderers.ToArray());
            highlight.highlighted = isHighlighted;
            base.UpdateMesh();
        }

        /// <summary>
        /// Two fields, because the x size covers both horizontal axes and y is the height.
        /// </summary>
        public override int GetNumberOfSizeFields () {
            return 2;
        }

        public override void UpdateViewSize () {
            base.UpdateViewSize();

            Vector3 size = (part as Structure).Size;
            size *= 0.5f;

            cylinder.width = size.x; cylinder.height = size.y; cylinder.length = size.x;

            UpdateMesh();
        }
    }
}
