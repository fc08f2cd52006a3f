// Stand-in for Runtime Transform Gizmos: the rotation gizmo behaviour and its look and settings, which only hold their values.
using UnityEngine;

namespace RTG
{
    public class RotationGizmoLookAndFeel3D
    {
        private readonly bool[] axisVisible = { true, true, true };

        public float Scale { get; private set; } = 1f;
        public GizmoCircle3DBorderType AxisBorderType { get; private set; } = GizmoCircle3DBorderType.Thin;
        public float AxisCylTorusWidth { get; private set; } = 0.05f;
        public float AxisCylTorusHeight { get; private set; } = 0.05f;
        public GizmoShadeMode ShadeMode { get; private set; } = GizmoShadeMode.Flat;
        public Color MidCapColor { get; private set; } = new Color(0f, 0f, 0f, 0.2f);
        public bool UseZoomFactor { get; private set; } = true;
        public bool IsCamLookSliderVisible { get; private set; } = true;
        public bool IsMidCapBorderVisible { get; private set; } = true;

        public void SetScale(float scale) => Scale = scale;
        public void SetAxisBorderType(GizmoCircle3DBorderType borderType) => AxisBorderType = borderType;
        public void SetAxisCylTorusWidth(float width) => AxisCylTorusWidth = width;
        public void SetAxisCylTorusHeight(float height) => AxisCylTorusHeight = height;
        public void SetShadeMode(GizmoShadeMode shadeMode) => ShadeMode = shadeMode;
        public void SetMidCapColor(Color color) => MidCapColor = color;
        public void SetUseZoomFactor(bool useZoomFactor) => UseZoomFactor = useZoomFactor;
        public void SetCamLookSliderVisible(bool isVisible) => IsCamLookSliderVisible = isVisible;
        public void SetMidCapBorderVisible(bool isVisible) => IsMidCapBorderVisible = isVisible;
        public void SetAxisVisible(int axisIndex, bool isVisible) => axisVisible[axisIndex] = isVisible;
    }

    public class RotationGizmoSettings3D
    {
        public float AxisTorusHoverEps { get; private set; } = 0.0065f;

        public void SetAxisTorusHoverEps(float eps) => AxisTorusHoverEps = eps;
    }

    public class RotationGizmo : GizmoBehaviour
    {
        public RotationGizmoLookAndFeel3D LookAndFeel3D { get; } = new RotationGizmoLookAndFeel3D();
        public RotationGizmoSettings3D Settings3D { get; } = new RotationGizmoSettings3D();
        public bool IsMidCapHoverable { get; private set; } = true;

        public void SetMidCapHoverable(bool isHoverable) => IsMidCapHoverable = isHoverable;
    }
}
