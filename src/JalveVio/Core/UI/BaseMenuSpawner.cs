using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Owns at most one live clone of menuTemplate: Show clones, configures and shows it, Hide lets
    /// it play its hide and destroy itself. IsShown is true exactly while the clone is held. Modal
    /// spawners also keep the stack of open modals, announced through the modal events.
    /// </summary>
    public class BaseMenuSpawner : MonoBehaviour, IEventResponder
    {
        /// <summary>
        /// Open modal spawners in the order they opened; the last one is the topmost.
        /// </summary>
        private static readonly List<BaseMenuSpawner> openModals = new List<BaseMenuSpawner>();

        [SerializeField]
        public bool isModal = false;

        [SerializeField]
        protected bool showAtLaunch = false;

        [SerializeField]
        protected BaseMenu menuTemplate;

        protected bool showOnHideComplete = false;
        public bool IsShown { get { return clone != null; } }
        protected BaseMenu clone;
        protected GameObject destroyingObject;

        public static bool ModalOpen { get { return openModals.Count > 0; } }

        protected virtual void Awake()
        {
            EventsManager.Instance.RegisterResponder(this, true);
        }

        /// <summary>
        /// Children left in the scene are destroyed at app start, so only clones made by this
        /// spawner exist; a menu shown at launch is shown then.
        /// </summary>
        public virtual void OnAppStart()
        {
            InitialClear();
            if (showAtLaunch)
            {
                Show(false);
            }
        }

        protected virtual void InitialClear()
        {
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
        }

        protected virtual void OnDestroy()
        {
            CloseModal(this);
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        /// <summary>
        /// A clone spawned while handling an event registered too late to be sent that event, so
        /// it is handed the event here, once the spawner has handled it.
        /// </summary>
        void IEventResponder.HandleEvent(BaseEvent baseEvent)
        {
            BaseMenu before = clone;
            if (baseEvent is UIEvent_AppStart)
            {
                OnAppStart();
            }
            HandleEvent(baseEvent);
            if (clone != null && clone != before)
            {
                clone.HandleEvent(baseEvent);
            }
        }

        public virtual void HandleEvent(BaseEvent baseEvent)
        {
        }

        /// <summary>
        /// The next hide to complete shows the menu again, e.g. with data queued while it was open.
        /// </summary>
        public void SetShowOnHideComplete()
        {
            showOnHideComplete = true;
        }

        public virtual void Show(bool animated = true)
        {
            if (IsShown)
            {
                return;
            }

            // A clone still hiding from an earlier Hide goes at once, so two never overlap.
            if (destroyingObject != null)
            {
                Destroy(destroyingObject);
                destroyingObject = null;
            }

            GameObject instance = Instantiate(menuTemplate.gameObject, transform);
            instance.SetActive(true);
            clone = instance.GetComponent<BaseMenu>();
            // Configure runs before Show, so content is filled before the show callback.
            clone.Configure();
            clone.Show(animated, null, this);

            if (isModal)
            {
                OpenModal(this);
            }
        }

        /// <summary>
        /// The clone is let go at once, so IsShown is false while its hide still plays.
        /// </summary>
        public virtual void Hide(bool animated = true)
        {
            if (!IsShown)
            {
                return;
            }

            BaseMenu hiding = clone;
            clone = null;
            destroyingObject = hiding.gameObject;
            CloseModal(this);
            hiding.Hide(animated, OnHideComplete);
        }

        protected virtual void OnHideComplete()
        {
            if (showOnHideComplete)
            {
                Show();
                showOnHideComplete = false;
            }
        }

        public BaseMenu GetClone()
        {
            return clone;
        }

        private static void OpenModal(BaseMenuSpawner spawner)
        {
            if (openModals.Contains(spawner))
            {
                return;
            }
            openModals.Add(spawner);
            if (openModals.Count == 1)
            {
                EventsManager.Instance.SendEvent(new UIEvent_ModalStackStarted());
            }
            EventsManager.Instance.SendEvent(new UIEvent_ModalSpawned());
        }

        private static void CloseModal(BaseMenuSpawner spawner)
        {
            if (!openModals.Remove(spawner) || EventsManager.Instance == null)
            {
                return;
            }
            EventsManager.Instance.SendEvent(new UIEvent_ModalDespawned());
            if (openModals.Count == 0)
            {
                EventsManager.Instance.SendEvent(new UIEvent_ModalStackEnded());
            }
        }
    }
}
