// Stand-in for Runtime Transform Gizmos: a behaviour attached to a gizmo, told of enabling and of drags.
namespace RTG
{
    public interface IGizmoBehaviour
    {
        void Init_SystemCall(Gizmo gizmo);
        void OnAttached();
        void OnEnabled();
        void OnDisabled();
        bool OnGizmoCanBeginDrag(int handleId);
        void OnGizmoDragBegin(int handleId);
        void OnGizmoDragUpdate(int handleId);
        void OnGizmoDragEnd(int handleId);
    }

    public abstract class GizmoBehaviour : IGizmoBehaviour
    {
        public Gizmo Gizmo { get; private set; }

        public void Init_SystemCall(Gizmo gizmo)
        {
            Gizmo = gizmo;
        }

        public virtual void OnAttached()
        {
        }

        public virtual void OnEnabled()
        {
        }

        public virtual void OnDisabled()
        {
        }

        public virtual bool OnGizmoCanBeginDrag(int handleId)
        {
            return true;
        }

        public virtual void OnGizmoDragBegin(int handleId)
        {
        }

        public virtual void OnGizmoDragUpdate(int handleId)
        {
        }

        public virtual void OnGizmoDragEnd(int handleId)
        {
        }
    }
}
