/*
 * Collects log messages in an in-memory list capped at 50000 entries and works out which of them
 * pass the current filters. Log stamps a missing time with SerialTime.Now. While frozen it buffers
 * messages; otherwise it appends each one and announces it with UIEvent_LogUpdated. Filtering
 * combines a per-controller exclusion list, a flag for messages without a known controller,
 * per-level toggles and a case-insensitive search text. As an event responder, it resets the
 * filters when a file is being opened and forgets controllers that are destroyed.
 */
using CalveVan;
using System.Collections.Generic;
using System.Diagnostics;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using JalveVio.Bottango;
using Debug = UnityEngine.Debug;

public class LogManager : MonoBehaviour, IEventResponder
{
    private static LogManager _instance;
    public static LogManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LogManager>();
            }

            return _instance;
        }
    }

    public bool consoleLog = false;
    public bool transmissionLogOnly = false;

    public string searchQuery = string.Empty;
    public bool filterInfo = false;
    public bool filterError = false;
    public bool filterWarn = false;
    public bool filterOut = false;
    public bool filterIn = false;

    public List<SerialController> filteredOutControllers = new List<SerialController>();
    public bool systemFilteredOut = false;
    public bool systemSoloed = false;
    public SerialController soloedController = null;

    /// <summary>
    /// Rebuilt on every read from SerialCommsManager's current controllers, leaving out those the
    /// user has filtered out.
    /// </summary>
    public List<SerialController> NonFilterControllers 
    { 
        get 
        {
            List<SerialController> nonFilterControllers = new List<SerialController>();
            foreach(SerialController controller in SerialCommsManager.Instance.GetAllControllers())
            {
                if( !filteredOutControllers.Contains(controller))
                {
                    nonFilterControllers.Add(controller);
                }
            }
            return nonFilterControllers;
        } 
    }


    List<LogMessage> frozenLogMessages = new List<LogMessage>();
    public bool Frozen { get; private set; }
    /// <summary>
    /// Freezing starts an empty buffer, which discards anything buffered before. Unfreezing clears
    /// Frozen first, so the buffered messages replayed through Log land in logMessages in their
    /// original order. They keep the times they were stamped with.
    /// </summary>
    public void Freeze(bool freeze)
    {
        if (freeze) 
        { 
            Frozen = true;
            frozenLogMessages = new List<LogMessage>();
            return;
        }

        Frozen = false;
        foreach(LogMessage logMessage in frozenLogMessages)
        {
            Log(logMessage.message, logMessage.timeMs, logMessage.context, logMessage.logLevel);
        }
        frozenLogMessages = new List<LogMessage>();

        return;
    }

    /// <summary>
    /// Only the main list is emptied. Messages buffered while frozen are kept.
    /// </summary>
    public void Clear()
    {
        logMessages = new List<LogMessage>();
    }

    public List<LogMessage> logMessages = new List<LogMessage>();
    /// <summary>
    /// Builds a new list on every read by testing each stored message, which can be up to 50000 of
    /// them.
    /// </summary>
    public List<LogMessage> FilteredLogMessages
    {
        get
        {
            List<LogMessage> filteredLogMessages = new List<LogMessage>();

            foreach (LogMessage message in logMessages)
            {
                if (!MessageIsFilteredOut(message))
                {
                    filteredLogMessages.Add(message);
                }
            }

            return filteredLogMessages;
        }
    }

    /// <summary>
    /// Returns true when the message should be hidden. A message whose context is null, or is not
    /// among the current controllers, counts as a system message and is hidden whenever
    /// systemFilteredOut is set. A controller message is hidden if its controller is in the
    /// exclusion list. Next comes the level toggle, where relay and secondary traffic share the
    /// outgoing or incoming toggle. The search text is checked last.
    /// </summary>
    public bool MessageIsFilteredOut(LogMessage m)
    {
        bool passesSoloFilter = false;
        if(m.context == null || !SerialCommsManager.Instance.GetAllControllers().Contains(m.context))
        {
            if(systemFilteredOut)
            {
                return true;
            }
            passesSoloFilter = true;
        }
        else 
        {
            if (filteredOutControllers.Contains(m.context))
            {
                return true;
            }
            else
            {
                passesSoloFilter = true;
            }
        }

        if (passesSoloFilter)
        {
            bool fromFilteredMessageType = false;
            switch (m.logLevel)
            {
                case CalveVan.LogLevel.Error:
                    fromFilteredMessageType = filterError;
                    break;
                case CalveVan.LogLevel.Warning:
                    fromFilteredMessageType = filterWarn;
                    break;
                case CalveVan.LogLevel.Info:
                    fromFilteredMessageType = filterInfo;
                    break;
                case CalveVan.LogLevel.RelayOutgoing:
                case CalveVan.LogLevel.Outgoing:
                case CalveVan.LogLevel.SecondaryOutgoing:
                    fromFilteredMessageType = filterOut;
                    break;
                case CalveVan.LogLevel.RelayIncoming:
                case CalveVan.LogLevel.Incoming:
                case CalveVan.LogLevel.SecondaryIncoming:
                    fromFilteredMessageType = filterIn;
                    break;
            }

            if (fromFilteredMessageType)
            {
                return true;
            }

            // An empty query disables text filtering. Otherwise the match ignores case, so the
            // query "STALL" keeps the message "Motor stalled".
            if (searchQuery != string.Empty && !m.message.Contains(searchQuery, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        return true;
    }

    public void LogWarning(string message)
    {
        Log(message, 0, null, CalveVan.LogLevel.Warning);
    }

    public void LogError(string message)
    {
        Log(message, 0, null, CalveVan.LogLevel.Error);
    }

    public void Log(LogMessage logMessage)
    {
        // A time of 0 means none was supplied, so the message is stamped on arrival.
        if(logMessage.timeMs == 0)
        {
            logMessage.timeMs = SerialTime.Now;
        }

        if (Frozen) 
        { 
            frozenLogMessages.Add(logMessage);
            return;
        }

        logMessages.Add(logMessage);
        // Once the cap is exceeded, the oldest message is dropped, so the list holds the most
        // recent 50000.
        if (logMessages.Count > 50000)
        {
            logMessages.RemoveAt(0);
        }

        EventsManager.Instance.SendEvent(new UIEvent_LogUpdated(logMessage));
    }

    public void Log(string msg, long timeMs = 0, SerialController context = null, CalveVan.LogLevel logLevel = CalveVan.LogLevel.Info)
    {
        Log(new LogMessage(msg, timeMs, context, logLevel));
    }

    public void StackTraceLog(string msg)
    {
    }

    public void Start()
    {
        JalveVio.Core.Events.EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDestroy()
    {
        Oestroy();
    }

    /// <summary>
    /// Checks EventsManager.Instance for null before unregistering, then removes this responder.
    /// </summary>
    public void Oestroy()
    {
        if (JalveVio.Core.Events.EventsManager.Instance != null)
        {
            JalveVio.Core.Events.EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    /// <summary>
    /// On file opening, every level toggle and the controller filter state are reset. The search
    /// text and the stored messages are kept.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if(baseEvent is UIEvent_ClearForFileOpening)
        {
            filterInfo = false;
            filterError = false;
            filterWarn = false;
            filterOut = false;
            filterIn = false;

            filteredOutControllers = new List<SerialController>();
            soloedController = null;
            systemFilteredOut = false;
            systemSoloed = false;
        }
        else if(baseEvent is UIEvent_ControllerDestroyed)
        {
            UIEvent_ControllerDestroyed e = baseEvent as UIEvent_ControllerDestroyed;
            if(filteredOutControllers.Contains(e.controller))
            {
                filteredOutControllers.Remove(e.controller);
            }
            if (soloedController == e.controller)
            {
                soloedController = null;
            }
        }
    }
}
