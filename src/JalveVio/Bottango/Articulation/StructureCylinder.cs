/*
 * Cylinder structure: attaching its view adds the cylinder view component and names a blank-named
 * part "Cylinder Structure" before running the base attach; duplicates are fresh cylinders.
 */
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation {
    public class StructureCylinder : Structure {

        public override void AttachView(GameObject instntiatedView, PartSpawnArguments arguments) {
            partView = instntiatedView.AddComponent<StructureCylinderView>();

            if(Name == string.Empty) {
                Name = "Cylinder Structure";
            }

            base.AttachView(instntiatedView, arguments);
        }

        public override Part CreateDuplicate() {
            return new StructureCylinder();
        }
    }
}
