/*
 * Shows the state of external time tracking. A background image fades between noTimeColor and
 * hasTimeColor, and a light flashes on each time event. The indicator stays hidden and out of
 * layout until tracking is enabled, and disabling hides it again. Two separate tweens are kept,
 * statusTween for the background and pingTween for the light. Each is killed before a new one
 * starts on the same image, so fades on one image never overlap.
 */
using DG.Tweening;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class ExternalTimeStatusIndicator : MonoBehaviour, IEventResponder
{
    [SerializeField] private GameObject activeParent;
    [SerializeField] private LayoutElement layoutElement;
    [SerializeField] private Image bgImage;
    [SerializeField] private Image lightImage;

    [SerializeField] private Color hasTimeColor = Color.black;
    [SerializeField] private Color noTimeColor = Color.black;
    [SerializeField] private Color pingActiveColor = Color.black;
    [SerializeField] private Color pingInactiveColor = Color.black;
    [SerializeField] private float tweenTime;
    [SerializeField] private float pingTime;

    private Tween statusTween = null;
    private Tween pingTween = null;
    public void Start()
    {
        EventsManager.Instance.RegisterResponder(this, true);
        activeParent.SetActive(false);
        // ignoreLayout keeps the hidden indicator from taking up space in the parent layout.
        layoutElement.ignoreLayout = true;
    }

    public void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if(baseEvent is UIEvent_ExternalTimeTrackingEnabled trackingEnabled)
        {
            activeParent.SetActive(true);
            layoutElement.ignoreLayout = false;

            // Enabling resets both images to their idle colors and stops both fades, so the
            // indicator starts from the no-time state.
            lightImage.color = pingInactiveColor;
            bgImage.color = noTimeColor;

            if (pingTween != null)
            {
                pingTween.Kill();
                pingTween = null;
            }

            if (statusTween != null)
            {
                statusTween.Kill();
                statusTween = null;
            }
        }
        else if(baseEvent is UIEvent_ExternalTimeTrackingDisabled trackingDisabled)
        {
            // Disabling only hides the indicator; colors and any running tweens are left as they
            // are.
            activeParent.SetActive(false);
            layoutElement.ignoreLayout = true;
        }
        else if (baseEvent is UIEvent_ExternalTimeTrackingTimeBegan beganTime)
        {
            if (statusTween != null)
            {
                statusTween.Kill();
                statusTween = null;
            }

            // Fades the background to hasTimeColor over tweenTime, then flashes the light.
            statusTween = bgImage.DOColor(hasTimeColor, tweenTime).SetEase(Ease.OutQuad);
            Ping();
        }
        else if (baseEvent is UIEvent_ExternalTimeTrackingTimeEnded endedTime)
        {
            if (statusTween != null)
            {
                statusTween.Kill();
                statusTween = null;
            }

            statusTween = bgImage.DOColor(noTimeColor, tweenTime).SetEase(Ease.OutQuad);
            Ping();
        }
        else if (baseEvent is UIEvent_ExternalTimeTrackingDrifted drifted)
        {
            // A drift changes no background state; it only flashes the light.
            Ping();
        }
    }

    /// <summary>
    /// Sets the light to pingActiveColor at once and fades it to pingInactiveColor over pingTime.
    /// Killing the previous ping first makes repeated events restart the flash.
    /// </summary>
    private void Ping()
    {
        if (pingTween != null)
        {
            pingTween.Kill();
            pingTween = null;
        }

        lightImage.color = pingActiveColor;
        pingTween = lightImage.DOColor(pingInactiveColor, pingTime).SetEase(Ease.OutQuad);
    }
}
