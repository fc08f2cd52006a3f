/*
 * Switches the scene camera between orthographic and perspective projection, keeps the button icon
 * in step with the mode, and broadcasts UIEvent_CameraProjectionChanged after each switch. It also
 * listens on the event bus. Loading a project or opening a file resets the camera to perspective
 * and shows or hides an offset panel depending on the project type. Inspector and mode events show
 * or hide that panel, and takeover video events fade the whole control out and back in. OnDestroy
 * unregisters the control as an event responder.
 */
using JalveVio.Core.UI;
using UnityEngine;
using JalveVio.Bottango.UI;
using UnityEngine.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;

public class IsoSwitch : BaseMenu, IEventResponder
{
    [SerializeField]
    private Image icon = null;

    [SerializeField]
    private Image iconDarken = null;

    [SerializeField]
    private Sprite perspSprite = null;

    [SerializeField]
    private Sprite isoSprite = null;

    [SerializeField]
    private TransitionableObject offsetTween = null;

    [SerializeField]
    private CanvasGroup canvasGroup = null;

    public void Start()
    {
        Configure();
    }

    public override void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void OnToggle(bool on)
    {
        if (on)
        {
            CameraControl.Instance.GetCamera().orthographic = true;
            // Unity allows a negative near plane in orthographic projection, so geometry slightly
            // behind the camera position still renders.
            CameraControl.Instance.GetCamera().nearClipPlane = -10f;
            EventsManager.Instance.SendEvent(new UIEvent_CameraProjectionChanged(true));
        }
        else
        {
            CameraControl.Instance.GetCamera().orthographic = false;
            // A perspective camera needs a positive near plane, so the value goes back to Unity's
            // default of 0.3.
            CameraControl.Instance.GetCamera().nearClipPlane = 0.3f;
            EventsManager.Instance.SendEvent(new UIEvent_CameraProjectionChanged(false));
        }

        // Both icon layers show the mode that has just been entered.
        icon.sprite = on ? isoSprite : perspSprite;
        iconDarken.sprite = on ? isoSprite : perspSprite;
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_NewProjectLoaded || baseEvent is UIEvent_FileOpened)
        {
            CameraControl.Instance.GetCamera().orthographic = false;
            CameraControl.Instance.GetCamera().nearClipPlane = 0.3f;
            icon.sprite = perspSprite;
            iconDarken.sprite = perspSprite;
            // The offset panel is shown for Bolt projects and hidden otherwise. Show and Hide are
            // called with false here, while the mode-driven calls below use the default argument.
            if (ProjectDefaults.Instance.BoltProject)
            {
                offsetTween.Show(false);
            }
            else
            {
                offsetTween.IgnoreNextSetInactive();
                offsetTween.Hide(false);
            }
            EventsManager.Instance.SendEvent(new UIEvent_CameraProjectionChanged(false));
        }
        else if (baseEvent is UIEvent_ShowTabInspector || baseEvent is UIEvent_SetModeAnimate || baseEvent is UIEvent_SetModeModelSolo)
        {
            // Returning early when the panel is already shown avoids restarting its Show
            // transition.
            if (offsetTween.IsShown())
            {
                return;
            }
            offsetTween.Show();
        }
        else if (baseEvent is UIEvent_EndTabInspector || baseEvent is UIEvent_SetModeConfigure)
        {
            // The panel stays up in ModelSolo mode, or while a single item is the only selection,
            // even when the inspector ends or Configure mode begins.
            if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.ModelSolo || StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() != null)
            {
                return;
            }
            offsetTween.IgnoreNextSetInactive();
            offsetTween.Hide();
        }
        else if (baseEvent is UIEvent_TakeoverVideoShowBegan)
        {
            // The control fades to invisible and stops taking input, but its GameObject stays
            // active, so it keeps receiving the later video-ended event.
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
        }
        else if (baseEvent is UIEvent_TakeoverVideoShowEnded)
        {
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
        }
    }
}
