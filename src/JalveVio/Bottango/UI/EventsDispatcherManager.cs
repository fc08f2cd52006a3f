using System.Collections.Generic;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Owns the editor mode. Switching mode deactivates the old mode's dispatcher, announces the new
    /// mode with its UIEvent_SetMode event and activates the new dispatcher; every event is then
    /// forwarded to the active dispatcher, and its end too.
    /// </summary>
    public class EventsDispatcherManager : MonoBehaviour, IEventResponder
    {
        public enum Mode
        {
            Any,
            Configure,
            Animate,
            Hardware,
            Media,
            ModelSolo
        }

        private static EventsDispatcherManager _instance;
        public static EventsDispatcherManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<EventsDispatcherManager>();
                }
                return _instance;
            }
        }

        [SerializeField] private UIEventsDispatcher configureDispatcher;
        [SerializeField] private UIEventsDispatcher animateDispatcher;
        [SerializeField] private UIEventsDispatcher hardwareDispatcher;
        [SerializeField] private UIEventsDispatcher mediaDispatcher;
        [SerializeField] private UIEventsDispatcher modelSoloDispatcher;

        private Mode currentMode = Mode.Any;
        private UIEventsDispatcher activeDispatcher;

        public void Awake()
        {
            _instance = this;
            EventsManager.Instance.RegisterResponder(this);
            EventsManager.Instance.onEventHandled += HandleEndOfEvent;
        }

        public void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
                EventsManager.Instance.onEventHandled -= HandleEndOfEvent;
            }
            if (_instance == this)
            {
                _instance = null;
            }
        }

        public Mode GetCurrentMode()
        {
            return currentMode;
        }

        public void SetMode(Mode mode)
        {
            // Any is no mode of its own, and setting the current mode again changes nothing.
            if (mode == Mode.Any || mode == currentMode)
            {
                return;
            }

            // The mode is the new one while the old dispatcher winds down, so what it sends
            // (closing the create tab, ending the inspector) is handled for the mode entered.
            currentMode = mode;
            if (activeDispatcher != null)
            {
                activeDispatcher.SetThisDispatcherInactive();
                activeDispatcher.enabled = false;
            }

            activeDispatcher = GetDispatcher(mode);

            BaseEvent modeEvent = CreateModeEvent(mode);
            EventsManager.Instance.SendEvent(modeEvent);

            if (activeDispatcher != null)
            {
                activeDispatcher.enabled = true;
                activeDispatcher.SetThisDispatcherActive();
                activeDispatcher.HandleEndOfEvent(modeEvent);
            }
        }

        private BaseEvent CreateModeEvent(Mode mode)
        {
            switch (mode)
            {
                case Mode.Animate:
                    return new UIEvent_SetModeAnimate();
                case Mode.Hardware:
                    return new UIEvent_SetModeHardware();
                case Mode.Media:
                    return new UIEvent_SetModeMedia();
                case Mode.ModelSolo:
                    return new UIEvent_SetModeModelSolo();
                case Mode.Configure:
                default:
                    return new UIEvent_SetModeConfigure();
            }
        }

        private UIEventsDispatcher GetDispatcher(Mode mode)
        {
            UIEventsDispatcher dispatcher;
            switch (mode)
            {
                case Mode.Configure:
                    dispatcher = configureDispatcher != null ? configureDispatcher : FindDispatcher<UIEventsDispatcher_Configure>();
                    break;
                case Mode.Animate:
                    dispatcher = animateDispatcher;
                    break;
                case Mode.Hardware:
                    dispatcher = hardwareDispatcher != null ? hardwareDispatcher : FindDispatcher<UIEventsDispatcher_Hardware>();
                    break;
                case Mode.Media:
                    dispatcher = mediaDispatcher != null ? mediaDispatcher : FindDispatcher<UIEventsDispatcher_Media>();
                    break;
                case Mode.ModelSolo:
                    dispatcher = modelSoloDispatcher != null ? modelSoloDispatcher : FindDispatcher<UIEventsDispatcher_ModelSolo>();
                    break;
                default:
                    dispatcher = null;
                    break;
            }
            return dispatcher;
        }

        private T FindDispatcher<T>() where T : UIEventsDispatcher
        {
            T found = GetComponentInChildren<T>(true);
            if (found == null)
            {
                found = FindObjectOfType<T>();
            }
            return found;
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            if (activeDispatcher != null && activeDispatcher.IsDispatcherActive)
            {
                activeDispatcher.HandleEvent(baseEvent);
            }
        }

        /// <summary>
        /// Once every responder has had an event, the active dispatcher shows the panel it queued.
        /// A mode event ends before its dispatcher is active; SetMode hands it over then.
        /// </summary>
        private void HandleEndOfEvent(BaseEvent baseEvent)
        {
            if (activeDispatcher != null && activeDispatcher.IsDispatcherActive)
            {
                activeDispatcher.HandleEndOfEvent(baseEvent);
            }
        }
    }
}
