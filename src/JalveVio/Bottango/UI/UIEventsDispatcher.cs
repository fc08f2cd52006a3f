using System;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Per-mode event handler. The EventsDispatcherManager forwards events to the dispatcher of the
    /// active mode only; subclasses queue the panel to show in typeToSetActive.
    /// </summary>
    public class UIEventsDispatcher : MonoBehaviour
    {
        protected Type typeToSetActive = null;
        protected Type currentActiveType = null;
        protected bool dispatcherActive = false;

        public bool IsDispatcherActive
        {
            get => dispatcherActive;
        }

        public virtual void SetThisDispatcherActive()
        {
            dispatcherActive = true;
            SetMenuActiveIfAny();
        }

        public virtual void SetThisDispatcherInactive()
        {
            dispatcherActive = false;
            typeToSetActive = null;
        }

        public virtual void HandleEvent(BaseEvent baseEvent)
        {
        }

        /// <summary>
        /// Called once every responder has seen the event; shows the queued panel, if any.
        /// </summary>
        public virtual void HandleEndOfEvent(BaseEvent uiEvent)
        {
            SetMenuActiveIfAny();
        }

        protected void SetMenuActiveIfAny()
        {
            if (typeToSetActive == null)
            {
                return;
            }

            currentActiveType = typeToSetActive;
            typeToSetActive = null;
            EventsManager.Instance.SendEvent(new UIEvent_MenuBecameActive(currentActiveType));
        }
    }
}
