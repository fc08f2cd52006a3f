/*
 * Event carrying a Motor and an ArticulationJoint, both set once by the constructor and read
 * through get-only properties.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_JointMotorLinkDeleted : BaseEvent
    {
        public Motor motor { get; }
        public ArticulationJoint joint { get; }

        public UIEvent_JointMotorLinkDeleted(Motor motor, ArticulationJoint joint)
        {
            this.motor= motor;
            this.joint = joint;
        }
    }
}
