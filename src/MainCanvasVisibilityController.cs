/*
 * Hides the main canvas group while a takeover video shows. The start event fades it to zero over
 * a quarter second and stops it from taking input or raycasts. The end event reverses both.
 */
using DG.Tweening;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class MainCanvasVisibilityController : MonoBehaviour, IEventResponder
{
    [SerializeField]
    private CanvasGroup canvasGroup;

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_TakeoverVideoShowBegan startEvent:
                canvasGroup.DOFade(0f, 0.25f);
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
                break;
            case UIEvent_TakeoverVideoShowEnded endEvent:
                canvasGroup.DOFade(1f, 0.25f);
                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
                break;
        }
    }
    private void Start()
    {
        // Registration happens in Start, so events sent before the first frame update are not
        // received.
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

}
