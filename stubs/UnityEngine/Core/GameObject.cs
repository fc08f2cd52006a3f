// Stand-in for the Unity engine: a scene object holding a Transform and components, with activation and component lookup.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Holds a scene object's Transform and component list, and registers itself with EngineLoop in
    /// the active scene when created. Activation is stored in activeSelf, and activeInHierarchy is
    /// worked out up the parent chain. When activeInHierarchy changes, PropagateActivation passes
    /// the change to the components and to self-active children. Component lookups skip components
    /// marked destroyed. DestroyNow marks the whole hierarchy as destroying, sends deactivation and
    /// then destruction to every component, detaches from the parent and unregisters each object.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelfValue = true;
        private Transform transformValue;
        internal bool isDestroying;
        internal int sceneHandle;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            sceneHandle = SceneManager.GetActiveScene().handle;
            if (withTransform)
            {
                transformValue = (Transform)CreateComponent(typeof(Transform));
                components.Add(transformValue);
            }
            EngineLoop.RegisterGameObject(this);
        }

        public Transform transform
        {
            get { return transformValue; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any integer is stored, unlike Unity, which accepts only layers 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        /// <summary>
        /// Any string is accepted, unlike Unity, which rejects a tag not defined in the project's
        /// tag list. CompareTag likewise just compares strings, without Unity's error for an
        /// undefined tag.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!activeSelfValue || isDestroyed)
                {
                    return false;
                }
                Transform p = transformValue != null ? transformValue.parentTransform : null;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            // On a destroyed object this returns silently, whereas Unity throws a
            // MissingReferenceException.
            if (activeSelfValue == value || isDestroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelfValue = value;
            bool now = activeInHierarchy;
            if (was != now)
            {
                PropagateActivation(now);
            }
        }

        /// <summary>Sends activation or deactivation to the components of this object and its self-active children.</summary>
        internal void PropagateActivation(bool active)
        {
            if (isDestroyed)
            {
                return;
            }
            foreach (Component c in components.ToArray())
            {
                if (isDestroyed || activeInHierarchy != active)
                {
                    return;
                }
                if (!c.isDestroyed && ReferenceEquals(c.ownerObject, this))
                {
                    if (active)
                    {
                        c.EngineActivate();
                    }
                    else
                    {
                        c.EngineDeactivate(false);
                    }
                }
            }
            if (transformValue == null)
            {
                return;
            }
            foreach (Transform child in transformValue.childList.ToArray())
            {
                if (ReferenceEquals(child.parentTransform, transformValue) && child.gameObject.activeSelfValue)
                {
                    child.gameObject.PropagateActivation(active);
                }
            }
        }

        internal Component CreateComponent(Type type)
        {
            GameObject saved = Component.pendingOwner;
            Component.pendingOwner = this;
            try
            {
                Component c = (Component)Activator.CreateInstance(type, true);
                c.ownerObject = this;
                return c;
            }
            finally
            {
                Component.pendingOwner = saved;
            }
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a component type that can be added.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (transformValue == null || transformValue.GetType() != componentType)
                {
                    ReplaceTransform(componentType);
                }
                return transformValue;
            }
            foreach (Type required in RequiredTypes(componentType))
            {
                if (GetComponent(required) == null)
                {
                    AddComponent(required);
                }
            }
            Component component = CreateComponent(componentType);
            components.Add(component);
            EngineLoop.RegisterComponent(component);
            if (activeInHierarchy)
            {
                component.EngineActivate();
            }
            return component;
        }

        private static IEnumerable<Type> RequiredTypes(Type componentType)
        {
            foreach (object attribute in componentType.GetCustomAttributes(true))
            {
                if (attribute.GetType().Name != "RequireComponent")
                {
                    continue;
                }
                foreach (var field in attribute.GetType().GetFields())
                {
                    if (field.FieldType == typeof(Type) && field.GetValue(attribute) is Type t && t != componentType)
                    {
                        yield return t;
                    }
                }
            }
        }

        internal void ReplaceTransform(Type transformType)
        {
            Transform replacement = (Transform)CreateComponent(transformType);
            Transform old = transformValue;
            if (old != null)
            {
                replacement.TakeOverFrom(old);
                components[components.IndexOf(old)] = replacement;
                old.isDestroyed = true;
            }
            else
            {
                components.Insert(0, replacement);
            }
            transformValue = replacement;
        }

        internal void SetTransformForClone(Transform t)
        {
            transformValue = t;
            components.Insert(0, t);
        }

        internal void SetActiveSelfSilently(bool value)
        {
            activeSelfValue = value;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.isDestroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.isDestroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            GetComponents(result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in components)
            {
                if (c is T t && !c.isDestroyed)
                {
                    results.Add(t);
                }
            }
        }

        private IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            if (transformValue == null)
            {
                yield break;
            }
            foreach (Transform child in transformValue.childList.ToArray())
            {
                foreach (GameObject go in child.gameObject.SelfAndDescendants(includeInactive))
                {
                    yield return go;
                }
            }
        }

        private IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (Transform t = transformValue; t != null; t = t.parentTransform)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    yield return t.gameObject;
                }
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject go in SelfAndDescendants(includeInactive))
            {
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            foreach (GameObject go in SelfAndDescendants(includeInactive))
            {
                Component found = go.GetComponent(type);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            GetComponentsInChildren(includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (GameObject go in SelfAndDescendants(includeInactive))
            {
                foreach (Component c in go.components)
                {
                    if (c is T t && !c.isDestroyed)
                    {
                        results.Add(t);
                    }
                }
            }
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            foreach (GameObject go in SelfAndAncestors(includeInactive))
            {
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            foreach (GameObject go in SelfAndAncestors(includeInactive))
            {
                result.AddRange(go.GetComponents<T>());
            }
            return result.ToArray();
        }

        // ---- destroying ----

        internal override void DestroyNow()
        {
            if (isDestroyed || isDestroying)
            {
                return;
            }
            List<GameObject> hierarchy = new List<GameObject>(SelfAndDescendants(true));
            foreach (GameObject go in hierarchy)
            {
                go.isDestroying = true;
            }
            if (activeInHierarchy)
            {
                foreach (GameObject go in hierarchy)
                {
                    foreach (Component c in go.components.ToArray())
                    {
                        c.EngineDeactivate(true);
                    }
                }
            }
            foreach (GameObject go in hierarchy)
            {
                foreach (Component c in go.components.ToArray())
                {
                    c.EngineDestroy();
                }
            }
            if (transformValue != null && transformValue.parentTransform != null)
            {
                transformValue.parentTransform.childList.Remove(transformValue);
                transformValue.parentTransform = null;
            }
            foreach (GameObject go in hierarchy)
            {
                foreach (Component c in go.components)
                {
                    c.isDestroyed = true;
                    EngineLoop.UnregisterObject(c);
                }
                go.isDestroyed = true;
                EngineLoop.UnregisterObject(go);
            }
        }
    }
}
