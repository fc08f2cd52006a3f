/*
 * Tutorial trigger whose Begin stores the completion callback and registers for events. It calls
 * the callback when the mode is set to Hardware. Dispose unregisters, and ShouldCompleteSequence
 * returns false.
 */
using System;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class TutorialTriggerMonitor_GoToHardware : ITutorialTriggerMonitor, IEventResponder
{
    private Action onComplete;
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_SetModeHardware)
        {
            onComplete();
        }
    }

    public void Begin(Action onComplete)
    {
        this.onComplete = onComplete;
        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void Dispose()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public bool ShouldCompleteSequence()
    {
        return false;
    }
}
