using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalveVio.Core.Events
{
    /// <summary>
    /// Hands each sent event at once, on the sender's thread, to every registered responder in the
    /// order they registered. A responder added during a dispatch gets the next event; one removed
    /// during a dispatch gets nothing more, not even the rest of the current one.
    /// </summary>
    public class EventsManager : MonoBehaviour
    {
        private static EventsManager _instance;
        public static EventsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<EventsManager>();
                }

                return _instance;
            }
        }

        private readonly List<IEventResponder> responders = new List<IEventResponder>();
        private readonly HashSet<IEventResponder> registeredResponders = new HashSet<IEventResponder>();
        private readonly Dictionary<Type, BaseEvent> lastSentEvents = new Dictionary<Type, BaseEvent>();

        /// <summary>
        /// Called with each event once every responder has had it.
        /// </summary>
        public event Action<BaseEvent> onEventHandled;

        void Awake()
        {
            _instance = this;
        }

        void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// True adds the responder to the chain (once, however often it is called); false takes it off.
        /// </summary>
        public void RegisterResponder(IEventResponder responder, bool regularEvents = true)
        {
            if (responder == null)
            {
                return;
            }

            if (regularEvents)
            {
                if (registeredResponders.Add(responder))
                {
                    responders.Add(responder);
                }
            }
            else if (registeredResponders.Remove(responder))
            {
                responders.Remove(responder);
            }
        }

        /// <summary>
        /// Keeps the event as the last one of its type, then calls every responder with it, then
        /// onEventHandled. A responder that throws is logged and the rest still get the event.
        /// </summary>
        public void SendEvent(BaseEvent baseEvent)
        {
            if (baseEvent == null)
            {
                return;
            }

            lastSentEvents[baseEvent.GetType()] = baseEvent;

            foreach (IEventResponder responder in responders.ToArray())
            {
                if (!registeredResponders.Contains(responder))
                {
                    continue;
                }

                // A destroyed component that never unregistered is dropped instead of called.
                if (responder is UnityEngine.Object unityObject && unityObject == null)
                {
                    RegisterResponder(responder, false);
                    continue;
                }

                try
                {
                    responder.HandleEvent(baseEvent);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
            onEventHandled?.Invoke(baseEvent);
        }

        /// <summary>
        /// The last event of exactly this type that was sent, or null if none was.
        /// </summary>
        public T GetLastSentEvent<T>() where T : BaseEvent
        {
            return lastSentEvents.TryGetValue(typeof(T), out BaseEvent baseEvent) ? (T)baseEvent : null;
        }
    }
}
