/*
 * Shows the text form of a tutorial step: header, body, optional image, step count and the next or
 * waiting state. It also places the draggable frame when the step asks for that. It drives both
 * arrows: a dedicated arrow for steps whose arrowRefId is "TutNext", and the scene TutorialArrow
 * for all other steps. Next, back and close go to the owning Menu_TutorialOverlay, and collapsing
 * swaps the UI only after the drag helper has shifted the frame.
 */
using DG.Tweening;
using TMPro;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class TutorialOverlay_TextWindow : MonoBehaviour
{
    TutorialSequence sequence;

    [SerializeField]
    TextMeshProUGUI headerText;
    [SerializeField]
    TextMeshProUGUI bodyText;
    [SerializeField]
    TextMeshProUGUI countText;

    [SerializeField]
    Image tutorialImage;

    [SerializeField]
    GameObject nextButton;
    [SerializeField]
    GameObject waitingGO;
    [SerializeField]
    JalveVioButton backButton;

    [SerializeField]
    TutorialOverlayDragHelper dragHelper;
    [SerializeField]
    GameObject collapsedUI;
    [SerializeField]
    GameObject expandedUI;

    [SerializeField]
    TutorialArrow arrow;

    [SerializeField]
    CanvasGroup tutNextArrow;
    private bool collapsed = false;

    bool tutNextShown = false;
    Menu_TutorialOverlay tutorialMenu;

    public void Configure (Menu_TutorialOverlay tutorialMenu, TutorialSequence sequence)
    {
        this.tutorialMenu = tutorialMenu;
        this.sequence = sequence;
        collapsed = false;
        collapsedUI.SetActive(false);
        expandedUI.SetActive(true);
    }

    // Pass to tutorial manager
    public void Close()
    {
        // The scene arrow is told to hide before the menu closes.
        arrow.SetStep(null);
        tutorialMenu.Close();
    }

    public void SetStep (int stepId)
    {
        headerText.text = sequence.steps[stepId].Header;
        bodyText.text = sequence.steps[stepId].Body;

        if (sequence.steps[stepId].helpImage == null)
        {
            tutorialImage.gameObject.SetActive(false);
        }
        else
        {
            tutorialImage.gameObject.SetActive(true);
            tutorialImage.sprite = sequence.steps[stepId].helpImage;
        }

        // The last step never offers next and shows the waiting state instead. So does any step
        // that has a trigger with requireTrigger set.
        if (sequence.steps.Count-1 == stepId)
        {
            waitingGO.SetActive(true);
            nextButton.SetActive(false);
        }
        else
        {
            if (sequence.steps[stepId].stepTrigger != TutorialSequenceStep.TutorialSequenceStepTrigger.None && sequence.steps[stepId].requireTrigger)
            {
                waitingGO.SetActive(true);
                nextButton.SetActive(false);
            }
            else
            {
                waitingGO.SetActive(false);
                nextButton.SetActive(true);
            }
        }

        // Back is marked not interactable only on the first step.
        backButton.desiredInteractableState = stepId != 0;

        // Step index 2 of a five-step sequence reads "3 / 5".
        countText.text = (stepId + 1).ToString() + " / " + sequence.steps.Count.ToString();

        // The layout is rebuilt before placement because SetNormalizedPosition reads the frame's
        // current size.
        LayoutRebuilder.ForceRebuildLayoutImmediate(dragHelper.transform as RectTransform);

        if (sequence.steps[stepId].hasSetPosition)
        {
            dragHelper.SetNormalizedPosition(sequence.steps[stepId].startPosNormalized);
        }

        // The "TutNext" ID shows the dedicated arrow and hides the scene arrow. Any other ID fades
        // the dedicated arrow out and passes the step to the scene arrow, which fades out if no
        // target matches.
        if (sequence.steps[stepId].arrowRefId == "TutNext")
        {
            if (!tutNextShown)
            {
                tutNextArrow.gameObject.SetActive(true);
                tutNextArrow.DOFade(1f, 0.25f);
                tutNextShown = true;
            }
            arrow.SetStep(null);
        }
        else
        {
            if (tutNextShown)
            {
                tutNextArrow.DOFade(0f, 0.25f).OnComplete(() =>
                {
                    tutNextArrow.gameObject.SetActive(false);
                });
                tutNextShown = false;
            }

            arrow.SetStep(sequence.steps[stepId]);
        }
        
    }

    public void NextStep ()
    {
        tutorialMenu.NextStep();
    }

    public void BackStep()
    {
        tutorialMenu.BackStep();
    }

    public void ToggleCollapse ()
    {
        collapsed = !collapsed;

        if (collapsed)
        {
            dragHelper.OffsetPosForMinimize();
        }
        else
        {
            dragHelper.OffsetPosForMaximize();
        }

        collapsedUI.SetActive(collapsed);
        expandedUI.SetActive(!collapsed);
    }
}
