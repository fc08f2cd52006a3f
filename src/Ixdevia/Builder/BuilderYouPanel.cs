/*
 * Shows and hides a panel in response to two events. A show request fades the main canvas group in
 * over half a second and, when flashing is asked for, starts an endless pulse on a second canvas
 * group. A hide request fades the panel out, and the start of any step snaps it hidden at once.
 * Both hide paths go through Hide, which first stops the pulse.
 */
using DG.Tweening;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Ixdevia.Builder
{
    public class BuilderYouPanel : MonoBehaviour
    {
        [SerializeField]
        CanvasGroup canvasGroup;

        [SerializeField]
        CanvasGroup flashCanvasGroup;

        /// <summary>
        /// Held so Hide can kill the looping pulse; null means no pulse is running.
        /// </summary>
        Tweener flashTween;

        void Start()
        {
           Event_ShowYou.onEventFired += OnShow;
            Event_StepStarted.onEvent_StepStarted += OnStepStarted;
        }

        private void OnDestroy()
        {
            Event_ShowYou.onEventFired -= OnShow;
            Event_StepStarted.onEvent_StepStarted -= OnStepStarted;
        }

        void OnShow(Event_ShowYouArguments args)
        {
            if (args.show)
            {
                canvasGroup.DOFade(1, 0.5f);

                if (args.flash)
                {
                    flashCanvasGroup.alpha = 1.0f;
                    // A loop count of -1 repeats forever, yoyoing the alpha between 1 and 0.5 once
                    // a second until Hide kills it.
                    flashTween = flashCanvasGroup.DOFade(0.5f, 1.0f).SetLoops(-1, LoopType.Yoyo);
                }
            }
            else
            {
                Hide(true);
            }
        }

        void OnStepStarted(Event_StepStartedArguments args)
        {
            Hide(false);
        }

        void Hide(bool animated)
        {
            if (flashTween != null)
            {
                flashTween.Kill();
                flashTween = null;
                // The flash group is reset to transparent only when a pulse existed.
                flashCanvasGroup.alpha = 0.0f;
            }
            if (animated)
            {
                canvasGroup.DOFade(0.0f, 0.5f);
            }
            else
            {
                canvasGroup.alpha = 0.0f;
            }
        }
    }
}
