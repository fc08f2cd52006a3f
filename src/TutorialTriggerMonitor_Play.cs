/*
 * Tutorial trigger that fires when an animation starts playing. It turns off the animation
 * manager's fullscreen video, then calls the callback stored by Begin. Dispose unregisters, and
 * ShouldCompleteSequence returns false.
 */
using System;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class TutorialTriggerMonitor_Play : ITutorialTriggerMonitor, IEventResponder
{
    private Action onComplete;
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_AnimationBeganPlaying)
        {
            JalveVio.Bottango.Articulation.AnimationManager.Instance.enableFullscreenVideo = false;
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
