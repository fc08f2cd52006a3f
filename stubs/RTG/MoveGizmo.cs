// Stand-in for Runtime Transform Gizmos: the move gizmo behaviour and its look and settings, which only hold their values.
using System.Collections.Generic;
using UnityEngine;

namespace RTG
{
    public class MoveGizmoLookAndFeel3D
    {
        private readonly HashSet<(int, AxisSign)> hiddenSliders = new HashSet<(int, AxisSign)>();
        private readonly HashSet<(int, AxisSign)> hiddenSliderCaps = new HashSet<(int, AxisSign)>();
        private readonly HashSet<PlaneId> hiddenDblSliders = new HashSet<PlaneId>();
        private readonly Color[] axisColors = { Color.red, Color.green, Color.blue };

        public GizmoLine3DType SliderLineType { get; private set; } = GizmoLine3DType.Thin;
        public float CylinderSliderRadius { get; private set; } = 0.1f;
        public GizmoShadeMode SliderShadeMode { get; private set; } = GizmoShadeMode.Flat;
        public GizmoShadeMode SliderCapShadeMode { get; private set; } = GizmoShadeMode.Lit;
        public Color HoveredColor { get; private set; } = Color.yellow;

        public void SetSliderVisible(int axisIndex, AxisSign axisSign, bool isVisible) => SetIn(hiddenSliders, (axisIndex, axisSign), !isVisible);
        public void SetSliderCapVisible(int axisIndex, AxisSign axisSign, bool isVisible) => SetIn(hiddenSliderCaps, (axisIndex, axisSign), !isVisible);
        public void SetDblSliderVisible(PlaneId planeId, bool isVisible) => SetIn(hiddenDblSliders, planeId, !isVisible);
        public void SetSliderLineType(GizmoLine3DType lineType) => SliderLineType = lineType;
        public void SetCylinderSliderRadius(float radius) => CylinderSliderRadius = radius;
        public void SetSliderShadeMode(GizmoShadeMode shadeMode) => SliderShadeMode = shadeMode;
        public void SetSliderCapShadeMode(GizmoShadeMode shadeMode) => SliderCapShadeMode = shadeMode;
        public void SetAxisColor(int axisIndex, Color color) => axisColors[axisIndex] = color;
        public void SetHoveredColor(Color color) => HoveredColor = color;

        internal static void SetIn<T>(HashSet<T> set, T key, bool add)
        {
            if (add) set.Add(key);
            else set.Remove(key);
        }
    }

    public class MoveGizmoSettings3D
    {
        public float DragSensitivity { get; private set; } = 1f;

        public void SetDragSensitivity(float sensitivity) => DragSensitivity = sensitivity;
    }

    public class MoveGizmo : GizmoBehaviour
    {
        public MoveGizmoLookAndFeel3D LookAndFeel3D { get; } = new MoveGizmoLookAndFeel3D();
        public MoveGizmoSettings3D Settings3D { get; } = new MoveGizmoSettings3D();
        public bool Use2DModeEnableHotkey { get; set; } = true;
    }
}
