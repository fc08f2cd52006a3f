// Stand-in for Runtime Transform Gizmos: the view-axes gizmo in a screen corner; a click on an axis cap raises onAxisCapClicked.
using System;
using UnityEngine;

namespace RTG
{
    public class SceneGizmoLookAndFeel
    {
        public float ScreenSize { get; set; } = 100f;
        public Vector2 ScreenOffset { get; set; }
    }

    public class SceneGizmo : GizmoBehaviour
    {
        public event Action<Quaternion> onAxisCapClicked;

        public SceneGizmoLookAndFeel SharedLookAndFeel { get; } = new SceneGizmoLookAndFeel();
        public Camera SceneGizmoCamera { get; internal set; }
        public Camera SceneCamera { get; internal set; }

        /// <summary>A click on the cap of an axis: the view rotation that looks along the opposite of that axis.</summary>
        public void ClickAxisCap(int axisIndex, AxisSign axisSign)
        {
            Vector3 axis = axisIndex == 0 ? Vector3.right : axisIndex == 1 ? Vector3.up : Vector3.forward;
            if (axisSign == AxisSign.Negative) axis = -axis;
            Vector3 up = axisIndex == 1 ? (axisSign == AxisSign.Positive ? Vector3.forward : Vector3.back) : Vector3.up;
            onAxisCapClicked?.Invoke(Quaternion.LookRotation(-axis, up));
        }
    }
}
