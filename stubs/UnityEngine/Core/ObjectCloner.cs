// Stand-in for the Unity engine: Instantiate's copy of an object, a GameObject with its children and components, fields copied the way the engine serializes them.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        private const int MaxDepth = 10;
        private static readonly object Skip = new object();
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly HashSet<Type> engineCoreTypes = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject), typeof(ScriptableObject)
        };

        public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source == null && original is Component component)
            {
                source = component.gameObject;
            }
            if (source == null)
            {
                return CloneAsset(original);
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<(GameObject original, GameObject clone)> pairs = new List<(GameObject, GameObject)>();
            GameObject root = CreateHierarchy(source, map, pairs);
            root.name = source.name + "(Clone)";

            foreach (var pair in pairs)
            {
                for (int i = 0; i < pair.original.components.Count; i++)
                {
                    Component from = pair.original.components[i];
                    if (map.TryGetValue(from, out object to))
                    {
                        CopyFields(from, to, map, 0);
                        if (from is Behaviour b)
                        {
                            ((Behaviour)to).SetEnabledSilently(b.enabled);
                        }
                    }
                }
            }

            Transform sourceTransform = source.transform;
            Transform cloneTransform = root.transform;
            if (parent != null)
            {
                parent.AttachChildRaw(cloneTransform);
            }
            if (position.HasValue)
            {
                cloneTransform.position = position.Value;
                cloneTransform.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent == null || worldSpace)
            {
                Vector3 worldScale = sourceTransform.lossyScale;
                cloneTransform.position = sourceTransform.position;
                cloneTransform.rotation = sourceTransform.rotation;
                if (parent != null)
                {
                    Vector3 parentScale = parent.lossyScale;
                    cloneTransform.localScale = new Vector3(
                        parentScale.x != 0f ? worldScale.x / parentScale.x : 0f,
                        parentScale.y != 0f ? worldScale.y / parentScale.y : 0f,
                        parentScale.z != 0f ? worldScale.z / parentScale.z : 0f);
                }
                else
                {
                    cloneTransform.localScale = worldScale;
                }
            }

            foreach (var pair in pairs)
            {
                foreach (Component c in pair.clone.components)
                {
                    EngineLoop.RegisterComponent(c);
                }
            }
            if (root.activeInHierarchy)
            {
                root.PropagateActivation(true);
            }
            return original is GameObject ? root : (Object)map[original];
        }

        private static GameObject CreateHierarchy(GameObject source, Dictionary<object, object> map, List<(GameObject, GameObject)> pairs)
        {
            GameObject clone = new GameObject(source.name, false);
            clone.SetActiveSelfSilently(source.activeSelf);
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.isStatic = source.isStatic;
            map[source] = clone;
            pairs.Add((source, clone));
            foreach (Component c in source.components)
            {
                if (c.isDestroyed)
                {
                    continue;
                }
                Component copy = clone.CreateComponent(c.GetType());
                map[c] = copy;
                if (c is Transform t)
                {
                    ((Transform)copy).CopyLocalFrom(t);
                    clone.SetTransformForClone((Transform)copy);
                }
                else
                {
                    clone.components.Add(copy);
                }
            }
            foreach (Transform child in source.transform.childList)
            {
                GameObject childClone = CreateHierarchy(child.gameObject, map, pairs);
                clone.transform.AttachChildRaw(childClone.transform);
            }
            return clone;
        }

        private static Object CloneAsset(Object original)
        {
            Object copy = original.CloneShallow();
            CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { { original, copy } }, 0);
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so)
            {
                so.Register();
            }
            return copy;
        }

        private static bool IsEngineType(Type t)
        {
            return t.Assembly == typeof(Object).Assembly;
        }

        /// <summary>The fields Instantiate copies: every field of a stand-in type; public or [SerializeField] fields of the program's types.</summary>
        private static FieldInfo[] CopiedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
                List<FieldInfo> fields = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && !engineCoreTypes.Contains(t); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                        {
                            continue;
                        }
                        if (IsEngineType(t) || f.IsPublic || HasAttribute(f, "SerializeField") || HasAttribute(f, "SerializeReference"))
                        {
                            fields.Add(f);
                        }
                    }
                }
                FieldInfo[] result = fields.ToArray();
                fieldCache[type] = result;
                return result;
            }
        }

        private static bool HasAttribute(FieldInfo f, string name)
        {
            foreach (object a in f.GetCustomAttributes(true))
            {
                string n = a.GetType().Name;
                if (n == name || n == name + "Attribute")
                {
                    return true;
                }
            }
            return false;
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in CopiedFields(from.GetType()))
            {
                object value = CopyValue(f.GetValue(from), map, IsEngineType(f.DeclaringType), depth);
                if (!ReferenceEquals(value, Skip))
                {
                    f.SetValue(to, value);
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, bool engineRules, int depth)
        {
            // A null field stays null in the clone here, whereas Unity's serializer gives the
            // clone an empty string, an empty array or List, or a new instance of a [Serializable]
            // class for such a field.
            if (value == null)
            {
                return null;
            }
            if (value is Object engineObject)
            {
                return map.TryGetValue(engineObject, out object mapped) ? mapped : engineObject;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            if (value is Delegate)
            {
                return Skip;
            }
            if (depth >= MaxDepth)
            {
                return engineRules ? value : Skip;
            }
            // A struct keeps all of its fields here. One that is not [Serializable] is returned as
            // it is. For a [Serializable] one, the boxed copy already holds every field before its
            // serialized fields are copied again. Unity leaves an unserialized struct field, and
            // the unserialized fields inside a serialized struct, at their defaults.
            if (t.IsValueType)
            {
                if (IsEngineType(t) || !t.IsSerializable)
                {
                    return value;
                }
                object boxed = RuntimeHelpers.GetObjectValue(value);
                CopyFields(value, boxed, map, depth + 1);
                return boxed;
            }
            // Arrays and Lists are copied element by element even when their elements are
            // themselves arrays or Lists. Unity does not serialize such nested collections, so it
            // would not copy that field at all.
            if (t.IsArray)
            {
                Array source = (Array)value;
                if (source.Rank != 1 || typeof(Delegate).IsAssignableFrom(t.GetElementType()))
                {
                    return engineRules ? value : Skip;
                }
                Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object element = CopyValue(source.GetValue(i), map, engineRules, depth + 1);
                    copy.SetValue(ReferenceEquals(element, Skip) ? null : element, i);
                }
                return copy;
            }
            if (t.IsGenericType && value is IList list && t.GetConstructor(Type.EmptyTypes) != null)
            {
                Type elementType = t.GetGenericArguments()[0];
                if (typeof(Delegate).IsAssignableFrom(elementType))
                {
                    return Skip;
                }
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                {
                    object element = CopyValue(item, map, engineRules, depth + 1);
                    copy.Add(ReferenceEquals(element, Skip) ? null : element);
                }
                return copy;
            }
            if (value is IDictionary dictionary)
            {
                if (!engineRules || t.GetConstructor(Type.EmptyTypes) == null)
                {
                    return engineRules ? value : Skip;
                }
                IDictionary copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry entry in dictionary)
                {
                    object item = CopyValue(entry.Value, map, engineRules, depth + 1);
                    if (!ReferenceEquals(item, Skip))
                    {
                        copy[CopyValue(entry.Key, map, engineRules, depth + 1)] = item;
                    }
                }
                return copy;
            }
            // The copy is made with the value's runtime type, so a derived instance held in a
            // field declared as its base class keeps its derived type and fields. Unity, for a
            // field without [SerializeReference], serializes only the declared type.
            if ((t.IsSerializable || IsEngineType(t)) && !(value is IEnumerable))
            {
                object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true)
                    : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return engineRules ? value : Skip;
        }
    }
}
