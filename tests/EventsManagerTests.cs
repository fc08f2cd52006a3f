/*
 * Checks the event hub's dispatch on a fresh hub object, without the studio rig. Each registered
 * responder must hear an event once and in registration order, even when it is registered twice. A
 * responder that another responder removes in the middle of a dispatch must hear nothing more of
 * that event or of later ones. Each test shuts the engine loop down in finally, whether or not its
 * assertions pass.
 */
using System.Collections.Generic;
using JalveVio.Core.Events;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EventsManagerTests
{
    private class PingEvent : BaseEvent { }

    private class Recorder : IEventResponder
    {
        public readonly List<string> log;
        public readonly string name;
        public System.Action onEvent;

        public Recorder(List<string> log, string name)
        {
            this.log = log;
            this.name = name;
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            log.Add(name);
            // onEvent lets a test run code from inside a dispatch, such as removing another
            // responder.
            onEvent?.Invoke();
        }
    }

    [Fact]
    public void DispatchGoesToEachResponderOnceInRegistrationOrder()
    {
        EventsManager manager = new GameObject("Events").AddComponent<EventsManager>();
        try
        {
            List<string> log = new List<string>();
            Recorder first = new Recorder(log, "first");
            Recorder second = new Recorder(log, "second");
            manager.RegisterResponder(first);
            manager.RegisterResponder(second);
            // Registering first a second time must not add a second call: the log below expects
            // two entries, not three.
            manager.RegisterResponder(first);

            PingEvent ping = new PingEvent();
            // The event is sent through the static Instance, not the local variable, so the new
            // component must be the one Instance reaches.
            EventsManager.Instance.SendEvent(ping);

            Assert.Equal(new[] { "first", "second" }, log);
            Assert.Same(ping, manager.GetLastSentEvent<PingEvent>());
        }
        finally
        {
            EngineLoop.Shutdown();
        }
    }

    [Fact]
    public void AResponderRemovedDuringADispatchGetsNothingMore()
    {
        EventsManager manager = new GameObject("Events").AddComponent<EventsManager>();
        try
        {
            List<string> log = new List<string>();
            Recorder first = new Recorder(log, "first");
            Recorder second = new Recorder(log, "second");
            // RegisterResponder with false removes the responder; first was registered earlier, so
            // it runs before second and removes it within the same dispatch.
            first.onEvent = () => manager.RegisterResponder(second, false);
            manager.RegisterResponder(first);
            manager.RegisterResponder(second);

            manager.SendEvent(new PingEvent());
            manager.SendEvent(new PingEvent());

            // After two sends the log holds two entries, both from first: second hears neither the
            // first event nor the later one.
            Assert.Equal(new[] { "first", "first" }, log);
        }
        finally
        {
            EngineLoop.Shutdown();
        }
    }
}
