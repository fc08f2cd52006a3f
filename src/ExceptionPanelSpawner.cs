/*
 * Watches every Unity log message and, for errors and exceptions, opens and fills the exception
 * panel. It skips this when warnings are suppressed or the message matches the ignore check.
 * Suppression and the autosave option are set by UI events in HandleEvent, so they hold whatever
 * the latest such event set.
 */
using CalveVan;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using UnityEngine;

public class ExceptionPanelSpawner : BaseMenuSpawner
{
    protected override void Awake()
    {
        base.Awake();

        // Subscribed in Awake and removed in OnDestroy so the static Application event does not
        // keep calling a destroyed spawner.
        Application.logMessageReceived += OnLog;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Application.logMessageReceived -= OnLog;
    }

    public bool editorSupress = false;
    public bool editorTest = false;

    bool supress = false;
    bool showAutoSave = false;

    void OnLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error)
        {
            if (supress)
            {
                //supressed, no errors shown.
                return;
            }

            if (!ValidCrash(condition))
            {
                return;
            }

            // Only the first error opens and configures the panel; later errors while it is shown
            // are dropped.
            if (!IsShown)
            {
                Show(true);
                (clone as ExceptionPanel).Configure(condition, stackTrace, showAutoSave);

                if (EventsManager.Instance != null)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ExceptionShown());
                }
            }
        }
    }

    private bool ValidCrash(string condition)
    {
        // Messages containing this output-device initialization failure are not treated as
        // crashes.
        if(condition.Contains("FMOD failed to initialize the output device"))
        {
            return false;
        }
        return true;
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        UIEvent_SupressExceptionWarnings eventSupressExceptionWarnings = baseEvent as UIEvent_SupressExceptionWarnings;

        if (eventSupressExceptionWarnings != null)
        {
            supress = eventSupressExceptionWarnings.supress;
        }
        else if (baseEvent is UIEvent_NewProjectLoaded || baseEvent is UIEvent_FileOpened)
        {
            showAutoSave = true;
        }
        else if (baseEvent is UIEvent_ClearForFileOpening)
        {
            showAutoSave = false;
        }
    }
}
