/*
 * Event carrying an ArticulationJoint and one of its OffsetType values, both fixed at construction
 * and read afterwards through get-only properties.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_JointSelectedOffsetChanged : BaseEvent
    {
        public ArticulationJoint joint { get; }
        public ArticulationJoint.OffsetType jointOffsetTarget { get; }

        public UIEvent_JointSelectedOffsetChanged(ArticulationJoint joint, ArticulationJoint.OffsetType jointOffsetTarget)
        {
            this.joint = joint;
            this.jointOffsetTarget = jointOffsetTarget;
        }
    }
}
