/*
 * Binds a toggle to external time tracking. Configure syncs the toggle to the manager's state one
 * frame later. Enabling is checked afterwards, so the toggle snaps back off if the manager did not
 * actually turn tracking on.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using UnityEngine;
using JalveVio.Core.Utility;

public class LTCEnableMenu : MonoBehaviour
{
    [SerializeField] JalveVioToggle externalTimeToggle = null;

    public void Configure()
    {
        DelayedCallManager.Instance.NextFrameCall(() =>
        {
            externalTimeToggle.SetState(LTCManager.Instance.externalTimeTrackingEnabled, false);
        });
    }

    public void SetExternalTimeEnabled(bool on)
    {
        if (on) 
        {
            LTCManager.Instance.EnableExternalTimeTracking();
            // Enabling can fail, so the flag is re-read rather than assumed.
            if (!LTCManager.Instance.externalTimeTrackingEnabled)
            {
                externalTimeToggle.SetState(false, true);
            }
        }
        else
        {
            LTCManager.Instance.DisableExternalTimeTracking();
        }
    }

    public void ShowSettings()
    {
        EventsManager.Instance.SendEvent(new UIEvent_ShowExternalTimeSettingsModal());
    }
}
