// Stand-in for the Unity engine: position, rotation and scale of an object in a parent/child hierarchy (world = parent TRS x local).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> childList = new List<Transform>();
        private Vector3 localPositionValue = Vector3.zero;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;

        public bool hasChanged { get; set; } = true;

        // ---- local values ----

        public virtual Vector3 localPosition
        {
            get { return localPositionValue; }
            set
            {
                localPositionValue = value;
                MarkChanged();
            }
        }

        public virtual Quaternion localRotation
        {
            get { return localRotationValue; }
            set
            {
                localRotationValue = Quaternion.Normalize(value);
                MarkChanged();
            }
        }

        public virtual Vector3 localScale
        {
            get { return localScaleValue; }
            set
            {
                localScaleValue = value;
                MarkChanged();
            }
        }

        public virtual Vector3 localEulerAngles
        {
            get { return localRotationValue.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        /// <summary>Marks this transform and everything under it as changed.</summary>
        protected virtual void MarkChanged()
        {
            hasChanged = true;
            foreach (Transform child in childList)
            {
                child.MarkChanged();
            }
        }

        // ---- world values ----

        public virtual Vector3 position
        {
            get { return parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public virtual Quaternion rotation
        {
            get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public virtual Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// This is a plain component-wise product of the local scales that ignores rotation. Unity
        /// derives lossyScale from the full world matrix, so the results differ when a rotated
        /// transform sits under a non-uniform scale.
        /// </summary>
        public virtual Vector3 lossyScale
        {
            get { return parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        // ---- space conversion ----

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = localRotationValue * Vector3.Scale(position, localScaleValue) + localPositionValue;
            return parentTransform == null ? p : parentTransform.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = parentTransform == null ? position : parentTransform.InverseTransformPoint(position);
            return DivideScale(Quaternion.Inverse(localRotationValue) * (p - localPositionValue), localScaleValue);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 v = parentTransform == null ? vector : parentTransform.InverseTransformVector(vector);
            return DivideScale(Quaternion.Inverse(localRotationValue) * v, localScaleValue);
        }

        private static Vector3 DivideScale(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);
        }

        // ---- hierarchy ----

        public new Transform transform
        {
            get { return this; }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform != null)
                {
                    t = t.parentTransform;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return childList.Count; }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public virtual void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentTransform))
            {
                return;
            }
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("SetParent: cannot make a transform a child of its own descendant.");
                return;
            }
            bool wasActive = gameObject != null && gameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (parentTransform != null)
            {
                parentTransform.childList.Remove(this);
            }
            parentTransform = parent;
            if (parent != null)
            {
                parent.childList.Add(this);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                localScale = DivideScale(worldScale, parentScale);
            }
            MarkChanged();
            OnParentChanged();
            bool nowActive = gameObject != null && gameObject.activeInHierarchy;
            if (wasActive != nowActive)
            {
                gameObject.PropagateActivation(nowActive);
            }
        }

        /// <summary>Hook for derived transforms (RectTransform) after the parent changed.</summary>
        protected virtual void OnParentChanged()
        {
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= childList.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return childList[index];
        }

        public Transform Find(string n)
        {
            if (n == null)
            {
                return null;
            }
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.childList)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
            {
                if (ReferenceEquals(t, parent))
                {
                    return true;
                }
            }
            return false;
        }

        public int GetSiblingIndex()
        {
            return parentTransform == null ? EngineLoop.RootIndex(this) : parentTransform.childList.IndexOf(this);
        }

        public virtual void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, because the call does nothing without a
            // parent, and SetAsFirstSibling and SetAsLastSibling then do nothing either. Unity
            // reorders root objects within their scene.
            if (parentTransform == null)
            {
                return;
            }
            List<Transform> siblings = parentTransform.childList;
            siblings.Remove(this);
            if (index < 0)
            {
                index = 0;
            }
            siblings.Insert(index > siblings.Count ? siblings.Count : index, this);
            parentTransform.OnChildrenOrderChanged();
        }

        /// <summary>Hook for derived transforms (RectTransform) after the order of the children changed.</summary>
        protected virtual void OnChildrenOrderChanged()
        {
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(parentTransform == null ? 0 : parentTransform.childList.Count - 1);
        }

        public IEnumerator GetEnumerator()
        {
            return childList.ToArray().GetEnumerator();
        }

        /// <summary>Takes the place of another transform on the same object (AddComponent of a RectTransform).</summary>
        internal virtual void TakeOverFrom(Transform old)
        {
            localPositionValue = old.localPositionValue;
            localRotationValue = old.localRotationValue;
            localScaleValue = old.localScaleValue;
            parentTransform = old.parentTransform;
            if (parentTransform != null)
            {
                int index = parentTransform.childList.IndexOf(old);
                parentTransform.childList[index] = this;
            }
            foreach (Transform child in old.childList)
            {
                child.parentTransform = this;
                childList.Add(child);
            }
            old.childList.Clear();
            old.parentTransform = null;
        }

        /// <summary>Copies the local values of another transform (used when cloning).</summary>
        internal void CopyLocalFrom(Transform other)
        {
            localPositionValue = other.localPositionValue;
            localRotationValue = other.localRotationValue;
            localScaleValue = other.localScaleValue;
        }

        /// <summary>Links a cloned child under this transform without any world-position adjustment.</summary>
        internal void AttachChildRaw(Transform child)
        {
            child.parentTransform = this;
            childList.Add(child);
        }
    }
}
