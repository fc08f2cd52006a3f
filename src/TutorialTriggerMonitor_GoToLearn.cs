/*
 * Tutorial trigger that calls the callback stored by Begin once the help modal is shown. Dispose
 * unregisters it.
 */
using System;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class TutorialTriggerMonitor_GoToLearn : ITutorialTriggerMonitor, IEventResponder
{
    private Action onComplete;
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ShowHelpModal)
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
        // Unlike the other monitors, this one returns true here.
        return true;
    }
}
