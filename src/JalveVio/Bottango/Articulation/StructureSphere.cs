/*
 * Sphere structure with a hemisphere fraction. Its pivot offsets use the full size on each axis,
 * and the vertical ones are scaled by one minus Hemisphere. Setting Hemisphere refreshes an
 * attached view, and deep copies carry the value over.
 */
using JalveVio.Bottango.UI;
using UnityEngine;

namespace JalveVio.Bottango.Articulation {
    public class StructureSphere : Structure {

        /// <summary>
        /// Backing field for Hemisphere; no range is enforced here.
        /// </summary>
        protected float _hemisphere;

        public override void AttachView(GameObject instantiatedPrefab, PartSpawnArguments arguments) {
            partView = instantiatedPrefab.AddComponent<StructureSphereView>();

            if(Name == string.Empty) {
                Name = "Sphere Structure";
            }

            base.AttachView(instantiatedPrefab, arguments);
        }

        public float Hemisphere {
            get { return _hemisphere; }
            set {
                _hemisphere = value;
                // The view may not exist yet, for example on a fresh clone before AttachView, so
                // the refresh is skipped then.
                if ( partView != null ) {
                    (partView as StructureSphereView).UpdateViewHemishpere();
                }
            }
        }

        /// <summary>
        /// Unlike the base offsets, the full size is used here. For Size.y 1 with Top, Hemisphere 0
        /// gives (0, -1, 0) and Hemisphere 0.5 gives (0, -0.5, 0).
        /// </summary>
        public override Vector3 GetPivotVector() {
            Vector3 pivotPos = Vector3.zero;
            switch (pivot){
                case Pivot.Center:
                    pivotPos = Vector3.zero;
                    break;
                case Pivot.Top:
                    pivotPos = new Vector3(0f, (Size.y * -1f) * (1f - Hemisphere), 0f);
                    break;
                case Pivot.Bottom:
                    pivotPos = new Vector3(0f, Size.y * (1f - Hemisphere), 0f);
                    break;
                case Pivot.Right:
                    pivotPos = new Vector3(Size.x * -1f, 0f, 0f);
                    break;
                case Pivot.Left:
                    pivotPos = new Vector3(Size.x, 0f, 0f);
                    break;
                case Pivot.Forward:
                    pivotPos = new Vector3(0f, 0f, Size.z * -1f);
                    break;
                case Pivot.Back:
                    pivotPos = new Vector3(0f, 0f, Size.z);
                    break;
                case Pivot.Custom:
                    pivotPos = customPivot;
                    break;
            }

            return pivotPos;
        }


        public override Part CreateDuplicate() {
            return new StructureSphere();
        }

        /// <summary>
        /// The base fields are copied first. Hemisphere is then assigned through the setter, which
        /// refreshes the clone's view if it already has one.
        /// </summary>
        public override void DeepCopyFieldsOntoPart(Part clone, bool rename) {
            base.DeepCopyFieldsOntoPart(clone, rename);
            (clone as StructureSphere).Hemisphere = this.Hemisphere;
        }
    }
}
