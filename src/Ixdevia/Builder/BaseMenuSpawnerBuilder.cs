/*
 * Owns at most one live copy of a menu template, instantiated as its own child on Show and handed
 * to that copy's Hide on Hide. IsShown tracks only the live copy, and the copy is cleared as soon
 * as hiding starts. A new Show can therefore begin while the old copy is still animating out; that
 * copy is kept in destroyingObject and destroyed at once if this happens. At app start the spawner
 * clears its children and, if showAtLaunch is set, shows without animation. SetShowOnHideComplete
 * queues one re-show after the next hide finishes.
 */
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.Events;

namespace Ixdevia.Builder
{
    public class BaseMenuSpawnerBuilder : MonoBehaviour
    {
        [SerializeField]
        public bool isModal = false;

        [SerializeField]
        bool showAtLaunch;

        [SerializeField]
        BaseMenuBuilder menuTemplate;


        protected bool showOnHideComplete = false;
        public bool IsShown { get { return clone != null; } }
        protected BaseMenuBuilder clone;
        protected GameObject destroyingObject;

        protected virtual void Awake()
        {
            Event_AppStart.onEvent_AppStart += OnEvent_AppStart;
        }

        protected virtual void OnDestroy()
        {
            Event_AppStart.onEvent_AppStart -= OnEvent_AppStart;
        }

        public virtual void OnEvent_AppStart(Event_AppStartArguments arguments)
        {
            InitialClear();
            if (showAtLaunch)
            {
                Show(false);
            }
        }

        protected virtual void InitialClear()
        {
            // Removes every child placed under the spawner, so only copies spawned by Show live
            // here.
            foreach (Transform child in transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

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

            // Unity's null comparison treats a destroyed object as null, so once a normal hide has
            // finished and destroyed the copy, this check skips it.
            if (destroyingObject != null)
            {
                Destroy(destroyingObject);
                destroyingObject = null;
            }

            clone = Instantiate(menuTemplate.gameObject, transform).GetComponent<BaseMenuBuilder>();
            // Configure runs before Show so the copy has its content when the transition starts.
            // Subclasses configure type-specific data after calling Show.
            clone.Configure();
            clone.Show(animated, null, this);
        }

        public virtual void Hide(bool animated = true)
        {
            if (!IsShown)
            {
                return;
            }

            BaseMenuBuilder hiding = clone;
            destroyingObject = hiding.gameObject;
            // Cleared before calling Hide so IsShown is already false while the hide animation
            // plays.
            clone = null;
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

        public BaseMenuBuilder GetClone()
        {
            return clone;
        }
    }
}
