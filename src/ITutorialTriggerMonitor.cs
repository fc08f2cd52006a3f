/*
 * Event responder that begins with a completion callback, can be disposed, and reports whether to
 * complete its sequence.
 */
using System;
using UnityEngine;
using CalveVan;
using JalveVio.Core.Events;

public interface ITutorialTriggerMonitor : IEventResponder
{
    void Begin(Action onComplete);
    void Dispose();
    bool ShouldCompleteSequence();
}
