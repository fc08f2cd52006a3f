// Stand-in for Runtime Transform Gizmos: creates and keeps the gizmos; a scene gizmo per camera.
using System.Collections.Generic;
using UnityEngine;

namespace RTG
{
    public class RTGizmosEngine : MonoSingleton<RTGizmosEngine>
    {
        private readonly List<Gizmo> gizmos = new List<Gizmo>();
        private readonly Dictionary<Camera, SceneGizmo> sceneGizmos = new Dictionary<Camera, SceneGizmo>();

        public IReadOnlyList<Gizmo> Gizmos => gizmos;

        public bool IsAnyGizmoHovered
        {
            get
            {
                foreach (Gizmo g in gizmos)
                {
                    if (g.IsEnabled && (g.IsHovered || g.IsDragged)) return true;
                }
                return false;
            }
        }

        public Gizmo CreateGizmo()
        {
            Gizmo gizmo = new Gizmo();
            gizmos.Add(gizmo);
            return gizmo;
        }

        public MoveGizmo CreateMoveGizmo() => CreateGizmo().AddBehaviour<MoveGizmo>();
        public RotationGizmo CreateRotationGizmo() => CreateGizmo().AddBehaviour<RotationGizmo>();
        public ScaleGizmo CreateScaleGizmo() => CreateGizmo().AddBehaviour<ScaleGizmo>();

        public void DeregisterGizmo(Gizmo gizmo)
        {
            gizmos.Remove(gizmo);
        }

        public SceneGizmo GetSceneGizmoByCamera(Camera camera)
        {
            if (camera == null) return null;
            if (!sceneGizmos.TryGetValue(camera, out SceneGizmo sceneGizmo))
            {
                sceneGizmo = CreateGizmo().AddBehaviour<SceneGizmo>();
                sceneGizmo.SceneCamera = camera;
                GameObject cameraObject = new GameObject("RTG Scene Gizmo Camera");
                cameraObject.transform.SetParent(transform, false);
                sceneGizmo.SceneGizmoCamera = cameraObject.AddComponent<Camera>();
                sceneGizmos[camera] = sceneGizmo;
            }
            return sceneGizmo;
        }
    }
}
