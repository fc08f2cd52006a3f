/*
 * Event carrying an ArticulationJoint, set once in the constructor and exposed read-only.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_PreviewArticulationJointAxis : BaseEvent
    {
        public ArticulationJoint joint { get; }

        public UIEvent_PreviewArticulationJointAxis(ArticulationJoint joint)
        {
            this.joint = joint;
        }
    }
}
