/*
 * Fills one row of the help modal's tutorial list from a TutorialSequence and, when clicked,
 * starts that sequence and asks the help modal to hide through an event.
 */
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class HelpModalTutorialCell : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI headerText;
    [SerializeField]
    TextMeshProUGUI bodyText;

    [SerializeField]
    GameObject completeObject;
    [SerializeField]
    GameObject incompleteObject;

    [SerializeField]
    GameObject clickIcon;
    [SerializeField]
    GameObject vidIcon;
    [SerializeField]
    GameObject linkIcon;

    TutorialSequence sequence;

    public void Configure (TutorialSequence sequence, bool complete, bool next)
    {
        this.sequence = sequence;
        headerText.text = sequence.sequenceName;
        bodyText.text = sequence.sequenceDescription;
        completeObject.SetActive(complete);
        // The incomplete marker appears only on a row flagged as next and not complete. The list
        // flags at most one row as next, so finished rows show the complete marker and the other
        // unfinished rows show neither.
        incompleteObject.SetActive(!complete & next);

        // A link sequence shows only the link icon, even if isVid is set; otherwise exactly one of
        // the click and video icons shows.
        if (sequence.isLink)
        {
            clickIcon.SetActive(false);
            vidIcon.SetActive(false);
            linkIcon.SetActive(true);
        }
        else
        {
            clickIcon.SetActive(!sequence.isVid);
            vidIcon.SetActive(sequence.isVid);
            linkIcon.SetActive(false);
        }
    }

    public void BeginSequence ()
    {
        TutorialManager.Instance.StartTutorial(sequence);

        UIEvent_HideHelpModal evt = new UIEvent_HideHelpModal();
        EventsManager.Instance.SendEvent(evt);
    }
}
