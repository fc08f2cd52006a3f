/*
 * Fades a canvas group out while a modal is shown and back to its earlier alpha when the modal
 * closes, driven by modal events from the events manager.
 */
using DG.Tweening;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class HideDuringModal : MonoBehaviour, IEventResponder
{
    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private float fadeDuration;

    /// <summary>
    /// Set only when a spawn actually faded the group, so a despawn restores only what a spawn hid.
    /// </summary>
    private bool shouldShow = false;
    private float cachedFade = 0f;

    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_ModalSpawned spawnEvent:
                // A group that is already invisible is left alone and shouldShow stays false, so
                // the despawn does not fade it in.
                if (Mathf.Approximately(0f, canvasGroup.alpha))
                    break;

                // The alpha at spawn time, or the target of a fade still running, is restored on
                // despawn, e.g. 0.6 fades to 0 and back to 0.6.
                if (!DOTween.IsTweening(canvasGroup))
                    cachedFade = canvasGroup.alpha;
                // Killing running tweens stops an earlier fade from competing with the fade to
                // zero.
                canvasGroup.DOKill();
                canvasGroup.DOFade(0, fadeDuration);

                shouldShow = true;
                break;
            case UIEvent_ModalDespawned despawnEvent:
                if (shouldShow)
                    canvasGroup.DOFade(cachedFade, fadeDuration);

                shouldShow = false;
                break;
        }
    }
}
