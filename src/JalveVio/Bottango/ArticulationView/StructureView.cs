/*
 * Specialises the part view for Structure parts: the largest component of the part's Size sets the
 * zoom scale, size changes are allowed, and each renderer is coloured directly with the part
 * colour in addition to the outline.
 */
using DG.Tweening;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using JalveVio.Core.Utility;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Color = UnityEngine.Color;
using RTG;

namespace JalveVio.Bottango.ArticulationView
{
    public class StructureView : PartView
    {
        protected Vector3 lastExpressedScale = Vector3.one;
        protected MeshFilter meshFilter = null;

        /// <summary>
        /// In this class it only reapplies the colour.
        /// </summary>
        public virtual void UpdateMesh()
        {
            UpdateColor();
        }

        /// <summary>
        /// Returns the largest size component; for example a size of (0.2, 1.5, 0.7) gives 1.5. The
        /// part must be a Structure.
        /// </summary>
        public override float GetZoomScale()
        {
            Vector3 structureSize = (part as Structure).Size;
            float returnValue = (part as Structure).Size.x;
            if (structureSize.y > returnValue) {
                returnValue = structureSize.y;
            }
            if (structureSize.z > returnValue) {
                returnValue = structureSize.z;
            }
            return returnValue;
        }

        protected override bool CanChangeSize()
        {
            return true;
        }

        /// <summary>
        /// Sets the base outline first, then sets each renderer's _Color to the part colour.
        /// </summary>
        public override void UpdateColor()
        {
            base.UpdateColor();
            foreach (MeshRenderer meshRenderer in meshRenderers) {
                meshRenderer.material.SetColor("_Color", part.Color);
            }
        }
    }
}
