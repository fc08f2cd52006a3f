// Stand-in for Runtime Transform Gizmos: the view-axes gizmo in a screen corner, with its look, its cameras and the axis-cap click event the camera listens to.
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
    }
}
