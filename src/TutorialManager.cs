/*
 * Holds the studio and Bolt tutorial sequences and runs one sequence at a time. Completion is
 * stored as tags under the completedTutorials player-prefs key. Those tags decide whether the tab
 * is badged and whether the first Bolt sequence starts automatically when a Maxwell or Cogbrow
 * project is created or opened. A video or link sequence opens its first step's external path and
 * is marked complete immediately. Any other sequence shows the overlay, which stays until
 * EndTutorial hides it.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using static JalveVio.Bottango.UI.EventsDispatcherManager;

public class TutorialManager : MonoBehaviour, IEventResponder
{
    private static TutorialManager _instance;
    /// <summary>
    /// Found lazily in the scene on first access; it stays null if no TutorialManager exists.
    /// </summary>
    public static TutorialManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<TutorialManager>();
            }
            return _instance;
        }
    }

    public List<TutorialSequence> StudioTutorialSequences = new List<TutorialSequence>();
    public List<TutorialSequence> BoltTutorialSequences = new List<TutorialSequence>();

    public void Start()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    /// <summary>
    /// Studio projects are never badged. Otherwise it returns true while any Bolt sequence's
    /// completion key is missing, and null tags count as none completed.
    /// </summary>
    public bool ShouldBadgeTab()
    {
        if (ProjectDefaults.Instance.StudioProject)
        {
            return false;
        }

        List<string> completedSequences = PlayerPrefsHelper.GetTagsForKey("completedTutorials");
        if (completedSequences == null)
        {
            completedSequences = new List<string>();
        }

        foreach (TutorialSequence sequence in BoltTutorialSequences)
        {
            if (!completedSequences.Contains(sequence.sequenceCompletionKey))
            {
                return true;
            }
        }

        return false;
    }


    public TutorialSequence sequenceInProgress;
    public void StartTutorial(TutorialSequence sequence)
    {
        // Any running sequence is ended without being completed first, so only one overlay is ever
        // shown.
        if (sequenceInProgress != null)
        {
            EndTutorial(false);
        }

        sequenceInProgress = sequence;

        if (sequence.isVid || sequence.isLink)
        {
            // Requires the sequence to have at least one step, because the path is taken from step
            // 0.
            Application.OpenURL(sequence.steps[0].externalVideoPath);//just open the link and end
            PlayerPrefsHelper.AddTagToKey("completedTutorials", sequenceInProgress.sequenceCompletionKey);
            sequenceInProgress = null;
            EventsManager.Instance.SendEvent(new UIEvent_TutorialSequenceCompleted(sequence));
        }
        else
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowTutorialOverlay(sequenceInProgress));
            // Any and ModelSolo leave the current mode as it is.
            if (sequenceInProgress.startingMode != Mode.Any && sequenceInProgress.startingMode != Mode.ModelSolo)
            {
                EventsDispatcherManager.Instance.SetMode(sequenceInProgress.startingMode);
            }
        }
    }

    /// <summary>
    /// Does nothing when no sequence is running. Passing false hides the overlay without recording
    /// completion.
    /// </summary>
    public void EndTutorial(bool complete)
    {
        if (sequenceInProgress != null)
        {
            if (complete)
            {
                PlayerPrefsHelper.AddTagToKey("completedTutorials", sequenceInProgress.sequenceCompletionKey);
                EventsManager.Instance.SendEvent(new UIEvent_TutorialSequenceCompleted(sequenceInProgress));
            }

            EventsManager.Instance.SendEvent(new UIEvent_HideTutorialOverlay());
            sequenceInProgress = null;
        }
    }

    [ContextMenu("Reset Tutorial Completion")]
    public void ResetCompletion()
    {
        // Clears every completion tag, so the tab badges again and the first Bolt sequence can
        // start automatically again.
        PlayerPrefsHelper.ResetKey("completedTutorials");
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if(baseEvent is UIEvent_NewProjectLoaded || baseEvent is UIEvent_FileOpened)
        {
            if (ProjectDefaults.Instance.BoltProject && (ProjectDefaults.Instance.defaults.BoltKey == "Maxwell" || ProjectDefaults.Instance.defaults.BoltKey == "Cogbrow"))
            {
                //if first load and we havent done tutorials, start it
                List<string> completedSequences = PlayerPrefsHelper.GetTagsForKey("completedTutorials");
                // Assumes BoltTutorialSequences is not empty; only its first sequence is checked
                // and started.
                if (completedSequences == null || !completedSequences.Contains(BoltTutorialSequences[0].sequenceCompletionKey))
                {
                    StartTutorial(BoltTutorialSequences[0]);
                }
            }
        }
    }
}
