// Stand-in for the Unity engine: the frame loop the host and tests drive (Start, Update, coroutines, LateUpdate, end of frame, destroy queue).
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private sealed class PendingDestroy
        {
            public Object target;
            public float time;
        }

        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        private static readonly List<PendingDestroy> destroyQueue = new List<PendingDestroy>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Raised once per frame between the coroutines and LateUpdate (tweening runs here).</summary>
        public static event Action OnFrameUpdate;

        /// <summary>The last exception thrown by a message, coroutine or frame handler (null if none since the last Shutdown).</summary>
        public static Exception LastException { get; private set; }

        /// <summary>Runs one frame of the engine, advancing Time by deltaTime seconds (scaled by Time.timeScale).</summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Application.BeginFrameOnMainThread();
            SceneManager.ProcessPendingLoad();
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.started && b.awoken && b.isActiveAndEnabled)
                {
                    b.started = true;
                    SendMessage(b, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, whatever deltaTime is, unlike Unity,
            // which runs it zero or more times per frame on its own fixed timestep.
            RunMessage("FixedUpdate");
            RunMessage("Update");
            Coroutine.RunPhase(false);
            Action frameUpdate = OnFrameUpdate;
            if (frameUpdate != null)
            {
                foreach (Action handler in frameUpdate.GetInvocationList())
                {
                    try
                    {
                        handler();
                    }
                    catch (Exception e)
                    {
                        ReportException(e);
                    }
                }
            }
            RunMessage("LateUpdate");
            Coroutine.RunPhase(true);
            ProcessDestroyQueue(false);
            Input.EndFrame();
        }

        /// <summary>Runs count frames of deltaTime seconds each.</summary>
        public static void RunFrames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame(deltaTime);
            }
        }

        /// <summary>Runs frames until the condition is true or maxFrames have run; returns whether it became true.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 6000, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                RunFrame(deltaTime);
            }
            return condition();
        }

        /// <summary>Destroys every live object (OnDisable/OnDestroy run) and resets time, scenes and input for a new start.</summary>
        public static void Shutdown()
        {
            // Newest first, so an object goes before the managers made ahead of it that its
            // OnDestroy may still reach.
            GameObject[] live = gameObjects.ToArray();
            Array.Reverse(live);
            foreach (GameObject go in live)
            {
                if (!go.isDestroyed && go.transform.parent == null)
                {
                    go.DestroyNow();
                }
            }
            foreach (GameObject go in gameObjects.ToArray())
            {
                go.DestroyNow();
            }
            foreach (ScriptableObject so in scriptableObjects.ToArray())
            {
                so.DestroyNow();
            }
            gameObjects.Clear();
            behaviours.Clear();
            scriptableObjects.Clear();
            destroyQueue.Clear();
            Coroutine.Reset();
            Time.Reset();
            SceneManager.Reset();
            Input.Reset();
            Application.ResetQuit();
            LastException = null;
        }

        // ---- messages ----

        private static void RunMessage(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started && b.isActiveAndEnabled)
                {
                    SendMessage(b, message);
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            lock (methodCache)
            {
                if (methodCache.TryGetValue(key, out MethodInfo cached))
                {
                    return cached;
                }
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
                        {
                            found = m;
                            break;
                        }
                    }
                    if (found != null)
                    {
                        break;
                    }
                }
                methodCache[key] = found;
                return found;
            }
        }

        /// <summary>Calls the method of that name taking the given arguments on the object if it has one (a coroutine Start is started).</summary>
        internal static void SendMessage(Object target, string message, params object[] arguments)
        {
            MethodInfo method = FindMethod(target.GetType(), message, arguments.Length);
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(target, arguments.Length == 0 ? null : arguments);
                // Any message whose method returns an IEnumerator is started as a coroutine here,
                // including Update or LateUpdate, which Unity refuses to run as coroutines.
                if (result is IEnumerator routine && target is MonoBehaviour b)
                {
                    b.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                ReportException(e.InnerException ?? e);
            }
        }

        internal static void ReportException(Exception e)
        {
            LastException = e;
            Debug.LogException(e);
        }

        // ---- registry ----

        internal static void RegisterGameObject(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static void RegisterComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                behaviours.Add(b);
            }
        }

        internal static void RegisterScriptableObject(ScriptableObject so)
        {
            scriptableObjects.Add(so);
        }

        internal static void UnregisterObject(Object o)
        {
            if (o is GameObject go)
            {
                gameObjects.Remove(go);
            }
            else if (o is MonoBehaviour b)
            {
                behaviours.Remove(b);
            }
            else if (o is ScriptableObject so)
            {
                scriptableObjects.Remove(so);
            }
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.isDestroyed && !go.isDestroying)
                {
                    yield return go;
                }
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
            {
                foreach (ScriptableObject so in scriptableObjects.ToArray())
                {
                    if (type.IsInstanceOfType(so) && !so.isDestroyed)
                    {
                        yield return so;
                    }
                }
                if (type != typeof(Object))
                {
                    yield break;
                }
            }
            foreach (GameObject go in LiveGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.isDestroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        /// <summary>Index of a root transform among the root objects of its scene.</summary>
        internal static int RootIndex(Transform t)
        {
            int index = 0;
            foreach (GameObject go in gameObjects)
            {
                if (go.transform == null || go.transform.parentTransform != null || go.sceneHandle != t.gameObject.sceneHandle)
                {
                    continue;
                }
                if (ReferenceEquals(go.transform, t))
                {
                    return index;
                }
                index++;
            }
            return 0;
        }

        /// <summary>The live root objects of a scene, in creation order.</summary>
        internal static List<GameObject> RootObjects(int sceneHandle)
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in LiveGameObjects())
            {
                if (go.transform.parentTransform == null && go.sceneHandle == sceneHandle && !go.keepOnLoad)
                {
                    roots.Add(go);
                }
            }
            return roots;
        }

        // ---- destroying ----

        internal static void QueueDestroy(Object target, float delay)
        {
            foreach (PendingDestroy pending in destroyQueue)
            {
                if (ReferenceEquals(pending.target, target))
                {
                    pending.time = Math.Min(pending.time, Time.time + delay);
                    return;
                }
            }
            destroyQueue.Add(new PendingDestroy { target = target, time = Time.time + Math.Max(0f, delay) });
        }

        internal static bool IsQueuedForDestroy(Object target)
        {
            return destroyQueue.Exists(pending => ReferenceEquals(pending.target, target));
        }

        /// <summary>Destroys the queued objects that are due (all of them when force is true).</summary>
        internal static void ProcessDestroyQueue(bool force)
        {
            foreach (PendingDestroy pending in destroyQueue.ToArray())
            {
                if (force || pending.time <= Time.time)
                {
                    destroyQueue.Remove(pending);
                    if (Object.IsAlive(pending.target))
                    {
                        pending.target.DestroyNow();
                    }
                }
            }
        }

        /// <summary>Destroys every root object of the scene that was not marked DontDestroyOnLoad, newest first.</summary>
        internal static void DestroyScene(int sceneHandle)
        {
            foreach (GameObject go in Enumerable.Reverse(RootObjects(sceneHandle)))
            {
                go.DestroyNow();
            }
        }
    }
}
