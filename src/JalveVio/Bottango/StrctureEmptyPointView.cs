/*
 * Structure view with no colliders, a fixed zoom scale of 1, no size fields and no user-facing
 * color.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalveVio.Bottango
{
    namespace ArticulationView
    {
        public class StrctureEmptyPointView : StructureView
        {
            public override void Configure(PartSpawnArguments arguments)
            {
                // The empty collider list is assigned before the base Configure runs, so anything
                // the base does with partColliders finds an empty list.
                partColliders = new List<Collider>();
                base.Configure(arguments);
            }

            public override float GetZoomScale()
            {
                return 1;
            }

            public override int GetNumberOfSizeFields()
            {
                return 0;
            }

            public override bool HasUserFacingColor()
            {
                return false;
            }
        }
    }
}
