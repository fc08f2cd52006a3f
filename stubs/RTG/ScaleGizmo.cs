// Stand-in for Runtime Transform Gizmos: the scale gizmo behaviour and its look, which only holds its values.
using System.Collections.Generic;

namespace RTG
{
    public class ScaleGizmoLookAndFeel3D
    {
        private readonly HashSet<(int, AxisSign)> hiddenSliders = new HashSet<(int, AxisSign)>();
        private readonly HashSet<(int, AxisSign)> hiddenSliderCaps = new HashSet<(int, AxisSign)>();

        public void SetSliderVisible(int axisIndex, AxisSign axisSign, bool isVisible) => MoveGizmoLookAndFeel3D.SetIn(hiddenSliders, (axisIndex, axisSign), !isVisible);
        public void SetSliderCapVisible(int axisIndex, AxisSign axisSign, bool isVisible) => MoveGizmoLookAndFeel3D.SetIn(hiddenSliderCaps, (axisIndex, axisSign), !isVisible);
    }

    public class ScaleGizmo : GizmoBehaviour
    {
        public ScaleGizmoLookAndFeel3D LookAndFeel3D { get; } = new ScaleGizmoLookAndFeel3D();
    }
}
