// Stand-in for Runtime Transform Gizmos: moves and rotates its target objects as its gizmo is dragged.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RTG
{
    public class ObjectTransformGizmo : GizmoBehaviour
    {
        [Flags]
        public enum Channels
        {
            None = 0,
            Position = 1,
            Rotation = 2,
            Scale = 4,
            All = Position | Rotation | Scale
        }

        protected bool _canBeginDrag = true;
        protected bool _canAffectPosition = true;

        private readonly List<GameObject> targetObjects = new List<GameObject>();
        private GameObject targetPivotObject;

        public GizmoSpace TransformSpace { get; private set; } = GizmoSpace.Global;
        public Channels TransformChannelFlags { get; private set; } = Channels.All;
        public GizmoObjectTransformPivot TransformPivot { get; private set; } = GizmoObjectTransformPivot.ObjectGroupCenter;

        public void SetTargetObject(GameObject targetObject)
        {
            targetObjects.Clear();
            if (targetObject != null) targetObjects.Add(targetObject);
            RefreshPositionAndRotation();
        }

        public void SetTargetObjects(IEnumerable<GameObject> objects)
        {
            targetObjects.Clear();
            if (objects != null)
            {
                foreach (GameObject go in objects)
                {
                    if (go != null && !targetObjects.Contains(go)) targetObjects.Add(go);
                }
            }
            RefreshPositionAndRotation();
        }

        public void SetTargetPivotObject(GameObject pivotObject)
        {
            targetPivotObject = pivotObject;
            RefreshPositionAndRotation();
        }

        public void SetTransformSpace(GizmoSpace space)
        {
            TransformSpace = space;
            RefreshRotation();
        }

        public void SetTransformChannelFlags(Channels flags) => TransformChannelFlags = flags;

        public void SetTransformPivot(GizmoObjectTransformPivot pivot)
        {
            TransformPivot = pivot;
            RefreshPosition();
        }

        public void SetCanBeginDrag(bool canBeginDrag) => _canBeginDrag = canBeginDrag;

        public void SetCanAffectPosition(bool canAffectPosition) => _canAffectPosition = canAffectPosition;

        public void RefreshPositionAndRotation()
        {
            RefreshPosition();
            RefreshRotation();
        }

        public void RefreshPosition()
        {
            if (Gizmo == null) return;
            GameObject pivot = PivotObject();
            if (TransformPivot == GizmoObjectTransformPivot.ObjectGroupCenter && targetObjects.Count > 1) Gizmo.Transform.Position3D = GroupCenter();
            else if (pivot != null) Gizmo.Transform.Position3D = pivot.transform.position;
        }

        public void RefreshRotation()
        {
            if (Gizmo == null) return;
            GameObject pivot = PivotObject();
            Gizmo.Transform.Space = TransformSpace;
            Gizmo.Transform.Rotation3D = TransformSpace == GizmoSpace.Local && pivot != null ? pivot.transform.rotation : Quaternion.identity;
        }

        public override void OnAttached() => RefreshPositionAndRotation();

        public override bool OnGizmoCanBeginDrag(int handleId) => _canBeginDrag && targetObjects.Count > 0;

        public override void OnGizmoDragBegin(int handleId) => RefreshPositionAndRotation();

        public override void OnGizmoDragUpdate(int handleId)
        {
            GizmoDragInfo info = Gizmo.DragInfo;
            List<GameObject> roots = TopTargets();
            switch (info.StepKind)
            {
                case 0:
                    if ((TransformChannelFlags & Channels.Position) == 0) return;
                    foreach (GameObject go in roots) MoveObject(go, info.RelativeDragOffset);
                    Gizmo.Transform.Position3D += info.RelativeDragOffset;
                    break;
                case 1:
                    if ((TransformChannelFlags & Channels.Rotation) == 0) return;
                    foreach (GameObject go in roots) RotateObject(go, info.RelativeDragRotation, PivotFor(go));
                    RefreshRotation();
                    break;
            }
        }

        protected virtual void MoveObject(GameObject gameObject, Vector3 moveVector)
        {
            if (!_canAffectPosition) return;
            gameObject.transform.position += moveVector;
        }

        protected virtual void RotateObject(GameObject gameObject, Quaternion rotation, Vector3 rotationPivot)
        {
            Transform t = gameObject.transform;
            if (_canAffectPosition) t.position = rotationPivot + rotation * (t.position - rotationPivot);
            t.rotation = rotation * t.rotation;
        }

        protected virtual void ScaleObject(GameObject gameObject, Vector3 scaleFactor, Vector3 scalePivot)
        {
            Transform t = gameObject.transform;
            t.localScale = Vector3.Scale(t.localScale, scaleFactor);
            if (_canAffectPosition) TransformEx.MoveAsIfScaled(t, scaleFactor, scalePivot);
        }

        private GameObject PivotObject()
        {
            if (targetPivotObject != null) return targetPivotObject;
            return targetObjects.Count > 0 ? targetObjects[targetObjects.Count - 1] : null;
        }

        private Vector3 PivotFor(GameObject go)
        {
            return TransformPivot == GizmoObjectTransformPivot.ObjectMeshPivot ? go.transform.position : Gizmo.Transform.Position3D;
        }

        private Vector3 GroupCenter()
        {
            if (targetObjects.Count == 0) return Vector3.zero;
            Bounds b = new Bounds(targetObjects[0].transform.position, Vector3.zero);
            foreach (GameObject go in targetObjects) b.Encapsulate(go.transform.position);
            return b.center;
        }

        /// <summary>Targets whose parents are not targets themselves, so nothing is moved twice.</summary>
        private List<GameObject> TopTargets()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in targetObjects)
            {
                if (go == null) continue;
                bool nested = false;
                for (Transform p = go.transform.parent; p != null && !nested; p = p.parent)
                {
                    nested = targetObjects.Contains(p.gameObject);
                }
                if (!nested) roots.Add(go);
            }
            return roots;
        }
    }
}
