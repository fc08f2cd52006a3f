/*
 * Shows an error report in a modal. Configure builds the report text from the app version, a fixed
 * platform label, the logged condition and the stack trace. It also snapshots up to the last 500
 * log-manager messages and decides whether the autosave section appears. The includeLog flag, set
 * by HandleLogToggle, decides whether the captured log is appended to both the on-screen text and
 * what Copy places on the clipboard. UpdateSave switches between an export button and the saved
 * path, and ExportAutoSave re-runs it after exporting.
 */
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ExceptionPanel : BaseMenu
{
    /// <summary>
    /// Caps the log snapshot; with 1,200 messages logged, numSkip is 700 and indices 700 to 1,199
    /// are captured.
    /// </summary>
    int maxNumLogLines = 500;

    [SerializeField] TextMeshProUGUI stackTraceText = null;
    [SerializeField] CanvasGroup copyConfirmation = null;

    [SerializeField] GameObject saveButton = null;
    [SerializeField] TextMeshProUGUI savePathText = null;
    [SerializeField] GameObject autosaveSection = null;

    [SerializeField] JalveVioToggle hwLog = null;

    string errorText = string.Empty;
    string capturedLog = string.Empty;
    bool includeLog = false;

    public void Configure(string condition, string stackTrace, bool showAutoSave)
    {
        string version = "Bottango version: " + Application.version;
        string platform = "Platform: ";
        platform += "Windows";

        errorText = "You can e-mail this error to error@support.example to help improve Bottango." + "\r\n" + version + "\r\n" + platform + "\r\n" + condition + "\r\n" + stackTrace;

        stackTraceText.text = errorText;

        //capture what's in the log
        int numSkip = LogManager.Instance.logMessages.Count - maxNumLogLines;
        // A negative skip means fewer messages than the cap exist, for example 120 messages gives
        // -380, so capture starts at index zero instead.
        if(numSkip < 0)
        {
            numSkip = 0;
        }
        for (int i = numSkip; i < LogManager.Instance.logMessages.Count; i++)
        {
            string line = LogManager.Instance.logMessages[i].message;
            // Carriage returns are stripped so the joined text uses bare newlines between
            // messages.
            line = line.Replace("\r", "");
            capturedLog += line + "\n";
        }
        // Resets the log toggle to off; at this point the displayed text holds only the error
        // report.
        hwLog.SetState(false, false);

        // The autosave section appears only when the caller asks for it and an autosave exists.
        if (showAutoSave && StudioSaveLoad.HasAutosave())
        {
            autosaveSection.SetActive(true);
            UpdateSave();
        }
        else
        {
            autosaveSection.SetActive(false);
        }
    }

    public void OnQuit()
    {
        Application.Quit();
    }

    public void Copy()
    {
        // Unity's TextEditor helper puts its text on the system clipboard when all of it is
        // selected and then copied.
        TextEditor te = new TextEditor();
        te.text = errorText;

        if (includeLog) 
        {
            te.text += "\n";
            te.text += "\n";
            te.text += "HW Log:";
            te.text += "\n";
            te.text += capturedLog;
        }

        te.SelectAll();
        te.Copy();

        // Shows the confirmation at full opacity, then fades it to zero over one second.
        copyConfirmation.alpha = 1;
        copyConfirmation.DOFade(0, 1);
    }

    public void UpdateSave()
    {
        // With a null or empty autosave path the export button is shown; otherwise the path text
        // replaces it.
        if (StudioSaveLoad.GetAutoSavePath() == null || StudioSaveLoad.GetAutoSavePath() == string.Empty)
        {
            saveButton.SetActive(true);
            savePathText.gameObject.SetActive(false);
        }
        else
        {
            saveButton.SetActive(false);
            savePathText.gameObject.SetActive(true);
            savePathText.text = "An autosave file was saved to: " + StudioSaveLoad.GetAutoSavePath(); 
        }
    }

    public void ExportAutoSave()
    {
        StudioSaveLoad.ExportAutoSave();
        // Re-reads the path so the panel shows the saved location if the export produced one.
        UpdateSave();
    }

    public void HandleLogToggle(bool on)
    {
        // The text is rebuilt from errorText on each toggle, so repeated toggling never stacks
        // copies of the log.
        if(on)
        {
            includeLog = true;
            stackTraceText.text = errorText;
            stackTraceText.text += "\n";
            stackTraceText.text += "\n";
            stackTraceText.text += "HW Log:";
            stackTraceText.text += "\n";
            stackTraceText.text += capturedLog;
        }
        else
        {
            includeLog = false;
            stackTraceText.text = errorText;
        }
    }
}
