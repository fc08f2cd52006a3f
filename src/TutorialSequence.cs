/*
 * Asset for one tutorial sequence: its display text, the completion key stored in player prefs,
 * the mode to switch to at start, its ordered steps, and flags that make it a video or link opened
 * externally or hide it.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using UnityEngine;
using static JalveVio.Bottango.UI.EventsDispatcherManager;

[CreateAssetMenu(fileName = "TutorialSequence", menuName = "Bottango Tutorial/New Sequence", order = 71)]
public class TutorialSequence : ScriptableObject
{
    public string sequenceName;
    public string sequenceDescription;
    public string sequenceCompletionKey;
    public Mode startingMode;
    public List<TutorialSequenceStep> steps = new List<TutorialSequenceStep>();
    public string tutorialVideoAssetBundleId = string.Empty;
    public bool isVid;
    public bool isLink;
    public bool hideInCogbrow;
    public bool hideInMaxwell;
    public bool hideInLouie;
}
