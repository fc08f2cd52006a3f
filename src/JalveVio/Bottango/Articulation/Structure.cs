/*
 * Base structure part: it stores a pivot choice and resolves it into a local offset from Size, and
 * views use that offset to shift their model. Changing the pivot asks the view to rebuild its
 * mesh. New structures start with a fixed default colour and unit size.
 */
using PrimitivesPro.GameObjects;
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation {
    public class Structure : Part {
        public PhysicsChainRoot associatedChainRoot;

        public virtual Pivot GetPivot () {
            return pivot;
        }

        public virtual void SetPivot (Pivot pivot) {
            // On entering Custom from a preset, customPivot is seeded with the preset's offset so
            // the model does not jump. This has to run before this.pivot is assigned, because
            // GetPivotVector reads the current mode.
            if(this.pivot != Pivot.Custom && pivot == Pivot.Custom) {
                customPivot = GetPivotVector();
            }

            this.pivot = pivot;

            (partView as StructureView).UpdateMesh();
        }

        /// <summary>
        /// Stores a custom offset without changing the mode; the offset only takes effect while the
        /// pivot is Custom.
        /// </summary>
        public virtual void SetPivot (Vector3 pivot) {
            customPivot = pivot;
            (partView as StructureView).UpdateMesh();
        }

        /// <summary>
        /// Each preset moves the model by half the size away from the named side. For example,
        /// Size.y 2 with Top gives (0, -1, 0), which puts the top face at the part origin.
        /// </summary>
        public virtual Vector3 GetPivotVector () {
            Vector3 pivotPos = Vector3.zero;
            switch (pivot){
                case Pivot.Center:
                    pivotPos = Vector3.zero;
                    break;
                case Pivot.Top:
                    pivotPos = new Vector3(0f, (Size.y * -1f) * 0.5f, 0f);
                    break;
                case Pivot.Bottom:
                    pivotPos = new Vector3(0f, Size.y * 0.5f, 0f);
                    break;
                case Pivot.Right:
                    pivotPos = new Vector3((Size.x * -1f) * 0.5f, 0f, 0f);
                    break;
                case Pivot.Left:
                    pivotPos = new Vector3(Size.x * 0.5f, 0f, 0f);
                    break;
                case Pivot.Forward:
                    pivotPos = new Vector3(0f, 0f, (Size.z * -1f) * 0.5f);
                    break;
                case Pivot.Back:
                    pivotPos = new Vector3(0f, 0f, Size.z * 0.5f);
                    break;
                case Pivot.Custom:
                    pivotPos = customPivot;
                    break;
            }

            return pivotPos;
        }

        public override void InitAsNew (Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot) {
            base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
            Color = new Color(0f, 192f / 255f, 1f);
            Size = Vector3.one;
        }

        public override Part CreateDuplicate () {
            return null;
        }
    }
}
