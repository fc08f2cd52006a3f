using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries a part whose home transform changed, with its local rotation and position before.
    /// </summary>
    public class UIEvent_PartHomeLocalTransformChanged : BaseEvent
    {
        public Part part { get; }
        public Quaternion previousLocalRotation { get; }
        public Vector3 previousLocalPosition { get; }

        public UIEvent_PartHomeLocalTransformChanged(Part part, Quaternion previousLocalRotation, Vector3 previousLocalPosition)
        {
            this.part = part;
            this.previousLocalRotation = previousLocalRotation;
            this.previousLocalPosition = previousLocalPosition;
        }
    }
}
