/*
 * Tutorial trigger that completes once every motor is live and fully connected. If that already
 * holds, Begin calls the callback immediately and never registers. Otherwise it stores the
 * callback and checks again after each effector live change. With no motors, the check passes
 * immediately. Dispose unregisters, and ShouldCompleteSequence returns false.
 */
using System;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class TutorialTriggerMonitor_EnableMotors : ITutorialTriggerMonitor, IEventResponder
{
    private Action onComplete;
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_EffectorLiveChanged)
        {
            if (Complete())
            {
                onComplete();
            }
        }
    }

    public void Begin(Action onComplete)
    {
        if (Complete())
        {
            onComplete();
        }
        else
        {
            this.onComplete = onComplete;
            EventsManager.Instance.RegisterResponder(this, true);
        }
    }

    private bool Complete()
    {
        // complete if every motor is live and fully connected
        Motor[] motors = PartDepot.Instance.GetParts<Motor>().ToArray();
        for (int i = 0; i < motors.Length; i++)
        {
            if(!motors[i].LiveAndFullyConnected())
            {
                return false;
            }
        }
        return true;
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
