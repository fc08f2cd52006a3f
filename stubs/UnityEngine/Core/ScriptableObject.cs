// Stand-in for the Unity engine: a data object outside the scene, created with CreateInstance (gets Awake/OnEnable, OnDisable/OnDestroy).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.Register();
            return instance;
        }

        /// <summary>Enters the object in the engine's list and sends Awake and OnEnable.</summary>
        internal void Register()
        {
            EngineLoop.RegisterScriptableObject(this);
            EngineLoop.SendMessage(this, "Awake");
            EngineLoop.SendMessage(this, "OnEnable");
        }

        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            EngineLoop.SendMessage(this, "OnDisable");
            EngineLoop.SendMessage(this, "OnDestroy");
            base.DestroyNow();
        }
    }
}
