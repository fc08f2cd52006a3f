/*
 * Shows a status light for the API server. The light stays hidden until an event reports the
 * server live. After that, each received request flashes the light to activeColor and fades it
 * back. Both event branches share the one colorTween field, so only one fade runs on the light at
 * a time.
 */
using DG.Tweening;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class APIStatusIndicator : MonoBehaviour, IEventResponder
{
    [SerializeField] private GameObject activeParent;
    [SerializeField] private LayoutElement layoutElement;
    [SerializeField] private Image lightImage;

    [SerializeField] private Color activeColor = Color.black;
    [SerializeField] private Color inactiveColor = Color.black;
    [SerializeField] private float tweenTime;

    private Tween colorTween = null;

    public void Start()
    {
        // Registration happens in Start, so the indicator begins hidden and out of layout until a
        // live event arrives.
        EventsManager.Instance.RegisterResponder(this, true);
        activeParent.SetActive(false);
        layoutElement.ignoreLayout = true;
    }

    public void OnDestroy()
    {
        // EventsManager may already be gone during teardown, so unregistering is skipped in that
        // case.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_APIServerLiveChanged serverLiveChanged)
        {
            if (serverLiveChanged.apiServerLive)
            {
                activeParent.SetActive(true);
                layoutElement.ignoreLayout = false;
                // Going live resets the light to its idle color and stops any fade left over from
                // an earlier request.
                lightImage.color = inactiveColor;

                if(colorTween != null)
                {
                    colorTween.Kill();
                    colorTween = null;
                }
            }
            else
            {
                activeParent.SetActive(false);
                layoutElement.ignoreLayout = true;
            }
        }
        else if(baseEvent is UIEvent_APIRequestRecieved)
        {
            if (colorTween != null)
            {
                colorTween.Kill();
                colorTween = null;
            }

            lightImage.color = activeColor;
            // Fades from activeColor back to inactiveColor over tweenTime seconds; with tweenTime
            // 0.5, each flash lasts half a second.
            colorTween = lightImage.DOColor(inactiveColor, tweenTime).SetEase(Ease.OutQuad);
        }
    }
}
