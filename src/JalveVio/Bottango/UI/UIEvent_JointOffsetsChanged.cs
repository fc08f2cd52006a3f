/*
 * Event carrying an ArticulationJoint in a public field that stays writable after construction.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_JointOffsetsChanged : BaseEvent
    {
        public ArticulationJoint joint;

        public UIEvent_JointOffsetsChanged(ArticulationJoint joint)
        {
            this.joint = joint;
        }
    }
}
