// Stand-in for the Unity engine: a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                if (ownerObject != null && !isDestroyed && ownerObject.activeInHierarchy)
                {
                    OnEnabledChanged(value);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledValue && !isDestroyed && ownerObject != null && ownerObject.activeInHierarchy; }
        }

        internal void SetEnabledSilently(bool value)
        {
            enabledValue = value;
        }

        /// <summary>Called when 'enabled' changes while the owner is active in the hierarchy.</summary>
        internal virtual void OnEnabledChanged(bool value)
        {
        }
    }
}
