// Stand-in for the Unity engine: a script component receiving Awake/OnEnable/Start/Update/... messages and running coroutines.
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's MonoBehaviour, this stub has no StopAllCoroutines, no string or IEnumerator
    /// overloads of StartCoroutine and StopCoroutine, and no Invoke.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enableSent;

        internal override void EngineActivate()
        {
            if (!awoken)
            {
                awoken = true;
                EngineLoop.SendMessage(this, "Awake");
                if (isDestroyed || ownerObject == null || !ownerObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (enabled && !enableSent)
            {
                enableSent = true;
                EngineLoop.SendMessage(this, "OnEnable");
            }
        }

        internal override void EngineDeactivate(bool destroying)
        {
            if (enableSent)
            {
                enableSent = false;
                EngineLoop.SendMessage(this, "OnDisable");
            }
            Coroutine.StopAll(this);
        }

        internal override void OnEnabledChanged(bool value)
        {
            if (value)
            {
                EngineActivate();
            }
            else if (enableSent)
            {
                enableSent = false;
                EngineLoop.SendMessage(this, "OnDisable");
            }
        }

        internal override void EngineDestroy()
        {
            if (enableSent)
            {
                enableSent = false;
                EngineLoop.SendMessage(this, "OnDisable");
            }
            if (awoken)
            {
                awoken = false;
                EngineLoop.SendMessage(this, "OnDestroy");
            }
            Coroutine.StopAll(this);
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null.");
                return null;
            }
            if (isDestroyed || ownerObject == null || !ownerObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, this))
            {
                routine.Stop();
            }
        }
    }
}
