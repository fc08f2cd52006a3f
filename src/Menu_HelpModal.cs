/*
 * Builds the help modal's list of tutorial rows, marks which rows are complete and which one comes
 * next, and offers buttons for docs, chat and resetting progress. Completed keys come from the
 * "completedTutorials" tag list in player prefs, and ProjectDefaults.BoltProject picks the Bolt or
 * Studio sequence list. The list is built a frame after Configure, and rebuilt on reset and
 * whenever a tutorial sequence completes.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Core.Utility;
using UnityEngine;

public class Menu_HelpModal : BaseMenu
{
    /// <summary>
    /// Keys of finished sequences, matched against each sequence's sequenceCompletionKey.
    /// </summary>
    List<string> completedTutorialKeys = new List<string>();

    [SerializeField]
    GameObject tutorialTemplate;
    /// <summary>
    /// Rows cloned in the last build, destroyed at the start of the next build so rebuilds never
    /// stack duplicate rows.
    /// </summary>
    List<GameObject> spawned = new List<GameObject>();
    

    public void Close ()
    {
        UIEvent_HideHelpModal evt = new UIEvent_HideHelpModal();
        EventsManager.Instance.SendEvent(evt);
    }

    public override void Configure()
    {
        base.Configure();

        // Deferred one frame through DelayedCallManager. The tag list may be null, which counts as
        // no completed tutorials.
        DelayedCallManager.Instance.NextFrameCall(() => 
        {
            completedTutorialKeys = PlayerPrefsHelper.GetTagsForKey("completedTutorials");

            if (completedTutorialKeys == null)
            {
                completedTutorialKeys = new List<string>();
            }

            if (ProjectDefaults.Instance.BoltProject)
            {
                BuildTutorialList(TutorialManager.Instance.BoltTutorialSequences);
            }
            else
            {
                BuildTutorialList(TutorialManager.Instance.StudioTutorialSequences);
            }
        });

    }

    void BuildTutorialList (List<TutorialSequence> sequences)
    {
        foreach (GameObject go in spawned)
        {
            Destroy(go);
        }

        spawned = new List<GameObject>();

        // The template is active only while cloning, so the clones start active while the template
        // itself stays hidden.
        tutorialTemplate.SetActive(true);
        bool hasNext = false;

        for (int i = 0; i < sequences.Count; i++)
        {
            TutorialSequence tutSequence = sequences[i];

            // A sequence flagged for a particular BoltKey value is left out of the list entirely,
            // so it can never become next.
            if (tutSequence.hideInMaxwell && ProjectDefaults.Instance.defaults.BoltKey == "Maxwell")
            {
                continue;
            }

            if (tutSequence.hideInLouie && ProjectDefaults.Instance.defaults.BoltKey == "Louie_p1")
            {
                continue;
            }

            if (tutSequence.hideInCogbrow && ProjectDefaults.Instance.defaults.BoltKey == "Cogbrow")
            {
                continue;
            }

            // Only the first visible uncompleted sequence is next. With sequences A, B, C and D
            // where A and C are complete, B is next, C shows complete and D shows neither marker.
            bool next = (!completedTutorialKeys.Contains(tutSequence.sequenceCompletionKey) && !hasNext);

            GameObject go = Instantiate(tutorialTemplate, tutorialTemplate.transform.parent);
            HelpModalTutorialCell tut = go.GetComponent<HelpModalTutorialCell>();
            tut.Configure(tutSequence, completedTutorialKeys.Contains(tutSequence.sequenceCompletionKey), next);
            spawned.Add(go);

            if (next)
            {
                hasNext = true;
            }
        }

        tutorialTemplate.SetActive(false);
    }

    public void Docs ()
    {
        // Preview builds open a different documentation address from other builds.
        if (AppVersionState.Instance.versionState == AppVersionState.VersionState.Preview)
        {
            Application.OpenURL("https://docspreview.animation-docs.example");
        }
        else
        {
            Application.OpenURL("https://docs.animation-docs.example");
        }
    }

    public void Chat()
    {
        Application.OpenURL("https://discord.gg/example-invite");
    }

    public void ResetTutorials ()
    {
        TutorialManager.Instance.ResetCompletion();
        // The list is cleared locally instead of reread, so the rebuilt list shows no completions
        // and marks the first visible sequence as next.
        completedTutorialKeys = new List<string>();
                    
        if (ProjectDefaults.Instance.BoltProject)
        {
            BuildTutorialList(TutorialManager.Instance.BoltTutorialSequences);
        }
        else
        {
            BuildTutorialList(TutorialManager.Instance.StudioTutorialSequences);
        }
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_TutorialSequenceCompleted)
        {
            completedTutorialKeys = PlayerPrefsHelper.GetTagsForKey("completedTutorials") ?? new List<string>();

            if (ProjectDefaults.Instance.BoltProject)
            {
                BuildTutorialList(TutorialManager.Instance.BoltTutorialSequences);
            }
            else
            {
                BuildTutorialList(TutorialManager.Instance.StudioTutorialSequences);
            }
        }
    }
}
