/*
 * Tweens the height of a drawer that holds tab content menus. Spawned menus are tracked in
 * shownMenus, and only one of them, activeSpawner, stays open: spawning a new one hides the
 * previous one and tweens the drawer's preferred height to the requested size. When LateUpdate
 * finds no tracked menus while the drawer is shown, it tweens the height to zero and hides the
 * last menu once that tween ends. Every tween step sends UIEvent_TabContentSizeChangeTweened, and
 * the camera is set off-center while the drawer is more than half the canvas height.
 */
using UnityEngine;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

namespace JalveVio.Bottango.UI
{
    public class TabContents : MonoBehaviour, IEventResponder
    {
        [SerializeField]
        LayoutElement layout;

        [SerializeField]
        RectTransform canvasRT;

        bool isShown = false;

        BaseMenuSpawner activeSpawner = null;

        private List<BaseMenuSpawner> shownMenus = new List<BaseMenuSpawner>();

        Tween killTween;

        void Start()
		{
            EventsManager.Instance.RegisterResponder(this);
        }
        void OnDestroy()
        {
            if(EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            switch (baseEvent)
            {
                // The menu is added only once. If it differs from the active one, the previous
                // menu is hidden, dropped from shownMenus, and the drawer resizes to the new
                // menu's desired size.
                case UIEvent_TabContentFillSpawned spawned:
                    if(!shownMenus.Contains(spawned.spawnedMenu))
                    {
                        shownMenus.Add(spawned.spawnedMenu);
                    }

                    if(activeSpawner != spawned.spawnedMenu)
                    {
                        if(activeSpawner != null)
                        {
                            activeSpawner.Hide(true);
                        }

                        if(shownMenus.Contains(activeSpawner))
                        {
                            shownMenus.Remove(activeSpawner);
                        }


                        activeSpawner = spawned.spawnedMenu;
                        HandleShowTab(spawned.desiredSize);
                    }
                    else if(killTween != null)
                    {
                        // The active menu spawned again while the drawer closes opens it again.
                        HandleShowTab(spawned.desiredSize);
                    }
                    break;

                // Only stops tracking the menu; the closing tween starts in LateUpdate once no
                // tracked menus remain.
                case UIEvent_TabContentFillDeSpawned deSpawned:
                    if(shownMenus.Contains(deSpawned.despawnedMenu))
                    {
                        shownMenus.Remove(deSpawned.despawnedMenu);
                    }
                    break;

                case UIEvent_TabContentSizeChange sizeChange:
                    HandleShowTab(sizeChange.newSize);
                    break;
            }            
        }

        /// <summary>
        /// Starts at most one close per opening, because isShown is cleared as soon as the close
        /// tween begins.
        /// </summary>
        void LateUpdate()
        {
            if(isShown)
            {
                if(shownMenus.Count == 0)
                {
                    killTween = DOTween.To(() => layout.preferredHeight, x => layout.preferredHeight = x, 0, 0.25f)
                    .OnComplete(() => 
                    {
                        // activeSpawner is copied and cleared first, so it is already null when
                        // Hide(false) runs on the menu.
                        var temp = activeSpawner;
                        activeSpawner = null;
                        if(temp != null)
                        {
                            temp.Hide(false);
                        }
                        killTween = null;
                    })
                    .OnUpdate(() => UpdateTween());
                    isShown = false;
                    CameraControl.Instance.SetOffCenter(false);
                }
            }
        }

        /// <summary>
        /// Killing the pending close without completing it keeps its OnComplete from hiding the
        /// menu that is being reopened. Example: an offset of 600 on a canvas 1000 high gives 0.6,
        /// which sets the camera off-center, while 400 gives 0.4, which does not.
        /// </summary>
        void HandleShowTab(float offset)
        {
            if(killTween != null)
            {
                killTween.Kill(false);
                killTween = null;
            }

            DOTween.To(() => layout.preferredHeight, x => layout.preferredHeight = x, offset, 0.25f)
            .OnUpdate(() => UpdateTween());


            var normalizedOffset = offset / canvasRT.rect.size.y;
            CameraControl.Instance.SetOffCenter(normalizedOffset > 0.5f);
            isShown = true;
        }

        void UpdateTween()
        {
            EventsManager.Instance.SendEvent(new UIEvent_TabContentSizeChangeTweened());
        }
    }
}
