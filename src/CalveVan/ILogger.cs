/*
 * Defines the log levels and a logger contract that takes either separate fields (text, time in
 * milliseconds, controller, level) or a prebuilt LogMessage.
 */
namespace CalveVan
{
    public enum LogLevel
    {
        Info,
        Outgoing,
        Incoming,
        Warning,
        Error,
        RelayIncoming,
        RelayOutgoing,
        SecondaryIncoming,
        SecondaryOutgoing,
    }

    public interface ILogger
    {
        void log(string msg, long timeMs, SerialController context, LogLevel logLevel);
        void log(LogMessage msg);
    }
}
