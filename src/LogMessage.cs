/*
 * Holds one log entry, with its text, a millisecond time, a source controller and a level, and
 * renders it as a single export line. ToExportString joins a time stamp, the controller name in
 * brackets (or "system" when none is set), a prefix chosen by level, and the message with line
 * breaks escaped.
 */
using UnityEngine;

public class LogMessage
{
    public string message = "";
    public long timeMs;
    public CalveVan.SerialController context;
    public CalveVan.LogLevel logLevel;

    public CalveVan.SerialController peerController;
    public CalveVan.SerialController bridgeController;

    public LogMessage(string msg, long timeMs, CalveVan.SerialController context, CalveVan.LogLevel logLevel) { 
        this.message = msg;
        this.timeMs = timeMs;
        this.context = context;
        this.logLevel = logLevel;
    }

    public string ToExportString()
    {
        // For timeMs 3723045 this gives ms 45, s 3, min 2 and hr 1, so the stamp reads
        // 1h:02m:03s:045. Hours wrap at 24, and the hour part is left out when it is zero.
        int ms = (int)(timeMs % 1000);
        int s = (int)(timeMs / 1000) % 60;
        int min = (int)((timeMs / 60000) % 60);
        int hr = (int)((timeMs / 3600000) % 24);
        string timeString = "";
        if (hr > 0)
        {
            timeString += hr + "h:";
        }
        if (min < 10)
        {
            timeString += "0";
        }
        timeString += min + "m:";
        if (s < 10)
        {
            timeString += "0";
        }
        timeString += s + "s:";
        // Pads milliseconds to three digits, so 45 becomes 045 and 7 becomes 007.
        if (ms < 100)
        {
            timeString += "0";
        }
        if (ms < 10)
        {
            timeString += "0";
        }
        timeString += ms;

        string controllerName = "system";
        if (context != null)
        {
            controllerName = context.Name;
        }

        // Errors and warnings get a label, incoming and outgoing traffic get << or >>, and any
        // other level gets no prefix.
        string category = "";
        if (logLevel == CalveVan.LogLevel.Error)
        {
            category = "ERROR ";
        }
        else if (logLevel == CalveVan.LogLevel.Warning)
        {
            category = "WARN ";
        }
        else if (logLevel == CalveVan.LogLevel.Incoming || logLevel == CalveVan.LogLevel.RelayIncoming || logLevel == CalveVan.LogLevel.SecondaryIncoming)
        {
            category = "<< ";
        }
        else if (logLevel == CalveVan.LogLevel.Outgoing || logLevel == CalveVan.LogLevel.RelayOutgoing || logLevel == CalveVan.LogLevel.SecondaryOutgoing)
        {
            category = ">> ";
        }

        // Escaping line feeds and carriage returns keeps each exported entry on one line.
        string escapedMsg = message.Replace("\n", "\\n");
        escapedMsg = escapedMsg.Replace("\r", "\\r");

        return timeString + " [" + controllerName + "] " + category + escapedMsg;
    }
}
