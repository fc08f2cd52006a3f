/*
 * Asset for one tutorial step: header and body text, an optional help image, a normalized start
 * position that defaults to (0.25, 0.25), an arrow reference id, video paths, and the trigger it
 * waits for.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TutorialSequenceStep", menuName = "Bottango Tutorial/New Sequence Step", order = 70)]
public class TutorialSequenceStep : ScriptableObject
{
    public bool hasSetPosition = false;
    public Sprite helpImage = null;
    public string Header = "";
    [TextArea(10, 40)]
    public string Body = "";
    public Vector2 startPosNormalized = new Vector2(0.25f, 0.25f);
    public string arrowRefId = string.Empty;
    public string tutorialVideoAssetBundlePath = string.Empty;
    /// <summary>
    /// For video and link sequences, TutorialManager opens this path from the first step only.
    /// </summary>
    public string externalVideoPath = string.Empty;

    public enum TutorialSequenceStepTrigger
    {
        None = 0,

        GoToLearn = 1,
        GoToHardware = 2,
        EnableMotors = 3,
        Calibrate = 4,
        GoToAnimate = 5,
        Play = 6,
    }
    public TutorialSequenceStepTrigger stepTrigger;
    public bool requireTrigger;
}
