/*
 * Keeps the master live toggle in step with SerialCommsManager and lets the user leave live mode.
 * The toggle is set from the manager in Start and from live-state events afterwards, and SetMaster
 * carries toggle changes back to the manager. While an animation plays with live off, the live
 * panel's CanvasGroup is made non-interactable, and stopping playback makes it interactable again.
 * Escape turns live off unless a file browser is open.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using JalveVio.Bottango;

public class ModeMaster : MonoBehaviour, IEventResponder
{
    [SerializeField] private CanvasGroup liveCanvasGroup;
    [SerializeField] private JalveVioToggle toggle;

    private bool supressKeyboard = false;

    public void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void Start()
    {
        // Start reads the current live state directly from the manager, since no event supplies it
        // at creation.
        toggle.SetState(SerialCommsManager.Instance.live, false);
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
        if(baseEvent is UIEvent_MasterLiveStateChanged syncChanged)
        {
            toggle.SetState(syncChanged.isLive, true);
        }
        else if (baseEvent is UIEvent_FileBrowswerOpened)
        {
            // While the file browser is open, Update ignores Escape.
            supressKeyboard = true;
        }
        else if (baseEvent is UIEvent_FileBrowswerClosed)
        {
            supressKeyboard = false;
        }
        else if (baseEvent is UIEvent_AnimationBeganPlaying)
        {
            // The panel is blocked only when not live; Update and SetMaster apply the same rule
            // when live is switched off mid-playback.
            if (!SerialCommsManager.Instance.live)
            {
                liveCanvasGroup.interactable = false;
            }
        }
        else if (baseEvent is UIEvent_AnimationStoppedPlaying)
        {
            liveCanvasGroup.interactable = true;
        }
    }

    public void Update()
    {
        if (supressKeyboard)
        {
            return;
        }
            

        // Escape acts only while live, so pressing it in the non-live state does nothing.
        if (SerialCommsManager.Instance.live && Input.GetKeyDown(KeyCode.Escape))
        {
            SerialCommsManager.Instance.SetLive(false);
            if (AnimationManager.Instance.animationPlayer.Playing)
            {
                liveCanvasGroup.interactable = false;
            }
        }
    }

    public void SetMaster(bool isOn)
    {
        SerialCommsManager.Instance.SetLive(isOn);
        if(!isOn && AnimationManager.Instance.animationPlayer.Playing)
        {
            liveCanvasGroup.interactable = false;
        }
    }
}
