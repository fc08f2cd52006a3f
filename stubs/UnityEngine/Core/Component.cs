// Stand-in for the Unity engine: a part attached to a GameObject, forwarding lookups to it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A component takes its owner from the thread-static pendingOwner when it is constructed, so
    /// it must be built while that is set. Lookups, tag checks and the name go to the owner.
    /// DestroyNow deactivates the component if the owner is active, calls EngineDestroy, leaves the
    /// owner's component list and unregisters from EngineLoop.
    /// </summary>
    public class Component : Object
    {
        [ThreadStatic]
        internal static GameObject pendingOwner;
        internal GameObject ownerObject;

        public Component()
        {
            ownerObject = pendingOwner;
        }

        public GameObject gameObject
        {
            get { return ownerObject; }
        }

        public Transform transform
        {
            get { return ownerObject != null ? ownerObject.transform : null; }
        }

        public override string name
        {
            get { return ownerObject != null ? ownerObject.name : base.name; }
            set
            {
                if (ownerObject != null)
                {
                    ownerObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public bool CompareTag(string tag)
        {
            return ownerObject.CompareTag(tag);
        }

        /// <summary>Called when the owner becomes active in the hierarchy (or the component is added to an active owner).</summary>
        internal virtual void EngineActivate()
        {
        }

        /// <summary>Called when the owner stops being active in the hierarchy, or before destroying.</summary>
        internal virtual void EngineDeactivate(bool destroying)
        {
        }

        /// <summary>Called once when the component is destroyed.</summary>
        internal virtual void EngineDestroy()
        {
        }

        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            if (this is Transform && ownerObject != null && !ownerObject.isDestroying)
            {
                Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
                return;
            }
            if (ownerObject != null && ownerObject.activeInHierarchy)
            {
                EngineDeactivate(true);
            }
            EngineDestroy();
            if (ownerObject != null)
            {
                ownerObject.components.Remove(this);
            }
            isDestroyed = true;
            EngineLoop.UnregisterObject(this);
        }

        public T GetComponent<T>()
        {
            return ownerObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return ownerObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return ownerObject.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results)
        {
            ownerObject.GetComponents(results);
        }

        public T GetComponentInChildren<T>()
        {
            return ownerObject.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return ownerObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return ownerObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return ownerObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return ownerObject.GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return ownerObject.GetComponentInParent<T>(includeInactive);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            return ownerObject.GetComponentsInParent<T>(includeInactive);
        }
    }
}
