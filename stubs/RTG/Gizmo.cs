// Stand-in for Runtime Transform Gizmos: a gizmo holding behaviours (move, rotate, scale, object transform); drags are driven through BeginDrag/DragMove/DragRotate/EndDrag.
using System.Collections.Generic;
using UnityEngine;

namespace RTG
{
    public delegate void GizmoPostDragBeginHandler(Gizmo gizmo, int handleId);
    public delegate void GizmoPostDragEndHandler(Gizmo gizmo, int handleId);

    public class GizmoTransform
    {
        public Vector3 Position3D { get; set; }
        public Quaternion Rotation3D { get; set; } = Quaternion.identity;
        public GizmoSpace Space { get; set; }

        /// <summary>World direction of an axis (0 x, 1 y, 2 z) with its sign.</summary>
        public Vector3 GetAxis3D(int axisIndex, AxisSign sign)
        {
            Vector3 axis = axisIndex == 0 ? Vector3.right : axisIndex == 1 ? Vector3.up : Vector3.forward;
            axis = Rotation3D * axis;
            return sign == AxisSign.Negative ? -axis : axis;
        }
    }

    public class GizmoDragInfo
    {
        /// <summary>World offset of the last drag step.</summary>
        public Vector3 RelativeDragOffset { get; internal set; }
        /// <summary>World offset since the drag began.</summary>
        public Vector3 TotalDragOffset { get; internal set; }
        /// <summary>Signed distance dragged along the handle's own direction since the drag began.</summary>
        public float RelativeUnrotatedOffset { get; internal set; }
        public Quaternion RelativeDragRotation { get; internal set; } = Quaternion.identity;
        /// <summary>Degrees turned about the handle's axis since the drag began.</summary>
        public float RelativeUnrotatedRotation { get; internal set; }
        /// <summary>What the last drag step did: 0 move, 1 rotate.</summary>
        internal int StepKind { get; set; }

        internal void Reset()
        {
            RelativeDragOffset = TotalDragOffset = Vector3.zero;
            RelativeUnrotatedOffset = RelativeUnrotatedRotation = 0f;
            RelativeDragRotation = Quaternion.identity;
        }
    }

    public class Gizmo
    {
        private readonly List<IGizmoBehaviour> behaviours = new List<IGizmoBehaviour>();

        public event GizmoPostDragBeginHandler PostDragBegin;
        public event GizmoPostDragEndHandler PostDragEnd;

        public GizmoTransform Transform { get; } = new GizmoTransform();
        public GizmoDragInfo DragInfo { get; } = new GizmoDragInfo();
        public bool IsEnabled { get; private set; } = true;
        public bool IsHovered { get; set; }
        public bool IsDragged { get; private set; }
        public int DragHandleId { get; private set; }

        public MoveGizmo MoveGizmo => GetFirstBehaviourOfType<MoveGizmo>();
        public RotationGizmo RotationGizmo => GetFirstBehaviourOfType<RotationGizmo>();
        public ObjectTransformGizmo ObjectTransformGizmo => GetFirstBehaviourOfType<ObjectTransformGizmo>();

        public T AddBehaviour<T>() where T : class, IGizmoBehaviour, new()
        {
            T behaviour = new T();
            behaviours.Add(behaviour);
            behaviour.Init_SystemCall(this);
            behaviour.OnAttached();
            if (IsEnabled) behaviour.OnEnabled();
            return behaviour;
        }

        public T GetFirstBehaviourOfType<T>() where T : class, IGizmoBehaviour
        {
            foreach (IGizmoBehaviour b in behaviours)
            {
                if (b is T t) return t;
            }
            return null;
        }

        public void SetEnabled(bool isEnabled)
        {
            if (IsEnabled == isEnabled) return;
            if (!isEnabled && IsDragged) EndDrag();
            IsEnabled = isEnabled;
            if (!isEnabled) IsHovered = false;
            foreach (IGizmoBehaviour b in behaviours.ToArray())
            {
                if (isEnabled) b.OnEnabled();
                else b.OnDisabled();
            }
        }

        /// <summary>Starts dragging a handle; false when the gizmo is disabled or a behaviour refuses.</summary>
        public bool BeginDrag(int handleId)
        {
            if (!IsEnabled || IsDragged) return false;
            foreach (IGizmoBehaviour b in behaviours)
            {
                if (!b.OnGizmoCanBeginDrag(handleId)) return false;
            }
            IsDragged = true;
            DragHandleId = handleId;
            DragInfo.Reset();
            foreach (IGizmoBehaviour b in behaviours.ToArray()) b.OnGizmoDragBegin(handleId);
            PostDragBegin?.Invoke(this, handleId);
            return true;
        }

        /// <summary>A drag step of a move handle by a world offset.</summary>
        public void DragMove(Vector3 worldOffset)
        {
            if (!IsDragged) return;
            DragInfo.StepKind = 0;
            DragInfo.RelativeDragOffset = worldOffset;
            DragInfo.TotalDragOffset += worldOffset;
            int axis = GizmoHandleId.GetAxis(DragHandleId);
            if (axis >= 0)
            {
                Vector3 direction = Transform.GetAxis3D(axis, GizmoHandleId.GetSign(DragHandleId));
                DragInfo.RelativeUnrotatedOffset = Vector3.Dot(DragInfo.TotalDragOffset, direction);
            }
            DragUpdate();
        }

        /// <summary>A drag step of a rotation handle by degrees about its axis (or about the given world axis).</summary>
        public void DragRotate(float degrees, Vector3? worldAxis = null)
        {
            if (!IsDragged) return;
            int axis = GizmoHandleId.GetAxis(DragHandleId);
            Vector3 direction = worldAxis ?? Transform.GetAxis3D(axis < 0 ? 1 : axis, AxisSign.Positive);
            DragInfo.StepKind = 1;
            DragInfo.RelativeDragRotation = Quaternion.AngleAxis(degrees, direction);
            DragInfo.RelativeUnrotatedRotation += degrees;
            DragUpdate();
        }

        private void DragUpdate()
        {
            foreach (IGizmoBehaviour b in behaviours.ToArray()) b.OnGizmoDragUpdate(DragHandleId);
        }

        public void EndDrag()
        {
            if (!IsDragged) return;
            IsDragged = false;
            int handleId = DragHandleId;
            foreach (IGizmoBehaviour b in behaviours.ToArray()) b.OnGizmoDragEnd(handleId);
            PostDragEnd?.Invoke(this, handleId);
        }
    }
}
