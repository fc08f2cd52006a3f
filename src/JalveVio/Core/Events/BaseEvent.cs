namespace JalveVio.Core.Events
{
    /// <summary>
    /// Base of every event sent through the EventsManager; each kind carries its own values.
    /// </summary>
    public abstract class BaseEvent
    {
    }
}
