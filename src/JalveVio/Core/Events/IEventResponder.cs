namespace JalveVio.Core.Events
{
    /// <summary>
    /// Receives every event sent through the EventsManager while registered with it.
    /// </summary>
    public interface IEventResponder
    {
        void HandleEvent(BaseEvent baseEvent);
    }
}
