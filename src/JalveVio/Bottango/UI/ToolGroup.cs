/*
 * Base class for a row of toggles that has one highlighted choice and a selector image sliding
 * behind it. Subclasses fill toggles, override HandleToggleClick to act on clicks and HandleEvent
 * to react to events, and call SetToggleActive to mark the chosen toggle. The group registers with
 * EventsManager in Awake and unregisters in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using JalveVio.Core.Events;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class ToolGroup : MonoBehaviour, IEventResponder
    {
        public RectTransform selectorImage;
        public CanvasGroup selectorImageCanvasGroup;
        public float tweenTime;
        protected List<ToolGroupToggle> toggles = new List<ToolGroupToggle>();
        protected ToolGroupToggle activeToggle;

        protected virtual void Awake()
        {
            EventsManager.Instance.RegisterResponder(this);
        }
        protected virtual void OnDestroy()
        {
            if(EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public void MoveSelectorToActive()
        {
            // The parent layout is rebuilt first so that the active toggle's anchoredPosition is
            // current when it is read as the tween target.
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);

            selectorImage.DOAnchorPos(((RectTransform)activeToggle.transform).anchoredPosition, tweenTime).SetEase(Ease.OutQuad);
        }

        /// <summary>
        /// Passing null deactivates every toggle and fades the selector out. Any other toggle
        /// becomes the only active one, the selector slides to it, and the selector fades in if it
        /// was not fully visible.
        /// </summary>
        protected void SetToggleActive(ToolGroupToggle toggle)
        {
            activeToggle = toggle;
            foreach(var t in toggles)
            {
                if(t != activeToggle)
                {
                    t.SetActive(false);
                }
            }

            if(activeToggle != null)
            {
                activeToggle.SetActive(true);
                MoveSelectorToActive();
                if(selectorImageCanvasGroup.alpha < 1f)
                {
                    selectorImageCanvasGroup.DOFade(1f, tweenTime);                
                }                
            }
            else
            {
                if(selectorImageCanvasGroup.alpha > 0f)
                {
                    selectorImageCanvasGroup.DOFade(0f, tweenTime);     
                }   
            }
        }
        

        public virtual void HandleToggleClick(ToolGroupToggle toggle)
        {
        }

        public virtual void HandleEvent(BaseEvent baseEvent)
        {
        }
    }

}
