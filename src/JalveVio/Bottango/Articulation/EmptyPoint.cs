/*
 * Defines an empty-point structure part: attaching its view adds the empty-point view component,
 * gives a blank name the default "Empty Point", then runs the base attach steps.
 */
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation {
    public class EmptyPoint : Structure {

        public override void AttachView(GameObject instantiatedPrefab, PartSpawnArguments arguments) {
            partView = instantiatedPrefab.AddComponent<StrctureEmptyPointView>();

            if ( Name == string.Empty ) {
                Name = "Empty Point";
            }

            base.AttachView(instantiatedPrefab, arguments);
        }

        /// <summary>
        /// A duplicate is a fresh instance, and any field copying happens elsewhere.
        /// </summary>
        public override Part CreateDuplicate() {
            return new EmptyPoint();
        }
    }
}
