/*
 * Shows a full overlay in media and hardware modes and hides it in animate, configure and
 * model-solo modes. The first hide-mode event snaps the overlay hidden without animation and marks
 * it initialized. Later hide-mode events stop raycast blocking, animate the hide and deactivate
 * the group when it ends. Show-mode events set the background colour by project type, activate the
 * group, block raycasts and animate in.
 */
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango.UI;

public class OverlayGroup : MonoBehaviour, IEventResponder
{
    [SerializeField] private TransitionableObject transition;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Image background;
    [SerializeField] private Color studioColor = Color.black;
    [SerializeField] private Color boltColor = Color.black;

    /// <summary>
    /// False until the first animate, configure or model-solo event has snapped the overlay hidden.
    /// </summary>
    bool initialized = false;

    void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    void OnDestroy()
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
            case UIEvent_SetModeAnimate _:
            case UIEvent_SetModeConfigure _:
            case UIEvent_SetModeModelSolo _:
                if (transition.IsShown() || !initialized)
                {
                    if (!initialized)
                    {
                        canvasGroup.gameObject.SetActive(false);
                        // Raycast blocking is turned off at once, so input reaches the UI
                        // underneath while the overlay fades.
                        canvasGroup.blocksRaycasts = false;
                        transition.Hide(false);
                        initialized = true;
                    }
                    else
                    {
                        canvasGroup.blocksRaycasts = false;
                        // The group is deactivated only after the hide animation ends, so the fade
                        // stays visible.
                        transition.Hide(true, () => canvasGroup.gameObject.SetActive(false));
                    }
                }
                break;
            case UIEvent_SetModeMedia _:
            case UIEvent_SetModeHardware _:
                // A repeated show-mode event while the overlay is already shown is ignored.
                if (!transition.IsShown())
                {
                    background.color = ProjectDefaults.Instance.BoltProject ? boltColor : studioColor;
                    canvasGroup.gameObject.SetActive(true);
                    canvasGroup.blocksRaycasts = true;
                    transition.Show();
                }
                break;

        }
    }
}
