/*
 * Cube structure: attaching its view adds the cube view component and names a blank-named part
 * "Cube Structure" before running the base attach; duplicates are fresh cubes.
 */
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation {
    public class StructureCube : Structure {

        public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments) {

            partView = instantiatedView.AddComponent<StructureCubeView>();

            if(Name == string.Empty) {
                Name = "Cube Structure";
            }

            base.AttachView(instantiatedView, arguments);
          
        }

        public override Part CreateDuplicate() {
            return new StructureCube();
        }

    }
}
