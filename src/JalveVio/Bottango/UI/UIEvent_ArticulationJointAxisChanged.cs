/*
 * Event carrying the ArticulationJoint whose axis changed, set once through the constructor.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_ArticulationJointAxisChanged : BaseEvent
    {
        public ArticulationJoint joint { get; }

        public UIEvent_ArticulationJointAxisChanged(ArticulationJoint joint)
        {
            this.joint = joint;
        }
    }
}
