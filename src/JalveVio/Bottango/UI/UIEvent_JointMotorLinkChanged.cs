/*
 * Event carrying a MotorJointLink, exposed through a get-only property named joint and set in the
 * constructor.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_JointMotorLinkChanged : BaseEvent
    {
        public MotorJointLink joint { get; }

        public UIEvent_JointMotorLinkChanged(MotorJointLink joint)
        {
            this.joint = joint;
        }
    }
}
