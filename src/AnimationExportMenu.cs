/*
 * Runs a four-step export wizard: choose animations, choose effectors, adjust settings, then
 * export. Configure builds a StudioExportConfig in one of two ways: from the result of Clone on
 * the last exported config, or fresh from every animation clip. It then shows the first stage.
 * Every stage component keeps a reference to this menu and reads and edits that config through the
 * public exportConfig field. GoNext and GoBack switch on currentStage and call the matching
 * SetStage method. That method activates the stage object, plays show, hide or reverse
 * transitions, calls the stage's Configure with this menu, and refreshes the page indicators and
 * the back and next buttons.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using System.Linq;
using UnityEngine;

public class AnimationExportMenu : BaseMenu
{
    [SerializeField]
    ExportAnimationStage_SelectAnimations stageSelectAnimations;
    [SerializeField]
    JalveVio.Core.Transitionable.TransitionableObject animationsTransition;
    [SerializeField]
    ExportAnimationStage_SelectEffectors stageSelectEffectors;
    [SerializeField]
    JalveVio.Core.Transitionable.TransitionableObject effectorsTransition;
    [SerializeField]
    ExportAnimationStage_Settings stageSettings;
    [SerializeField]
    JalveVio.Core.Transitionable.TransitionableObject settingsTransition;
    [SerializeField]
    ExportAnimationStage_Export stageExport;
    [SerializeField]
    JalveVio.Core.Transitionable.TransitionableObject exportTransition;
    [SerializeField]
    JalveVio.Core.Transitionable.TransitionableObject page2Indication;
    [SerializeField]
    JalveVio.Core.Transitionable.TransitionableObject page3Indication;
    [SerializeField]
    JalveVio.Core.Transitionable.TransitionableObject page4Indication;

    [SerializeField]
    JalveVioButton backButton;
    [SerializeField]
    JalveVioButton nextButton;

    /// <summary>
    /// Replaced on each Configure; the stages read it through the menu every time rather than
    /// holding the config object themselves.
    /// </summary>
    public StudioExportConfig exportConfig;

    /// <summary>
    /// Tells SetStageSelectAnims whether the wizard has been laid out yet. False means deactivate
    /// the later stages directly; true means the first stage is being returned to with a reverse
    /// transition.
    /// </summary>
    private bool initialSet = false;

    enum Stage
    {
        selectAnims,
        selectEffectors,
        settings,
        export,
    }

    /// <summary>
    /// Read by GoNext, GoBack and UpdatePaginationIndication; each SetStage method sets it before
    /// calling UpdatePaginationIndication.
    /// </summary>
    Stage currentStage = Stage.selectAnims;

    public override void Configure()
    {
        initialSet = false;
        if(ProjectDefaults.Instance.defaults.lastExportedConfig != null)
        {
            // Validate runs before the second null check, and only that second check decides
            // between the saved config and a fresh one; if the field is then null, the code falls
            // through to building a new config.
            ProjectDefaults.Instance.defaults.Validate();

            if(ProjectDefaults.Instance.defaults.lastExportedConfig != null)
            {
                // The wizard edits the value returned by Clone, not the stored defaults object.
                exportConfig = ProjectDefaults.Instance.defaults.lastExportedConfig.Clone();
                SetStageSelectAnims();
                return;
            }
        }

        // Fresh config: every clip from the animation manager is added, and play-on-start and
        // loop-on-start are off.
        exportConfig = new StudioExportConfig();
        exportConfig.AddClips(AnimationManager.Instance.animationClips);
        exportConfig.playOnStart = false;
        // The starting clip is only set when at least one animation clip exists.
        if (exportConfig.playbackClipSettings.Any())
            exportConfig.startingClip = exportConfig.playbackClipSettings[0].clip;
        exportConfig.loopOnStart = false;
        SetStageSelectAnims();
    }

    void SetStageSelectAnims()
    {
        currentStage = Stage.selectAnims;
        stageSelectAnimations.gameObject.SetActive(true);
        UpdatePaginationIndication();
        // Configure resets initialSet, so reopening the menu on the same instance takes the
        // initial branch.
        if (initialSet)
        {
            animationsTransition.TransitionTo("reverse");
            effectorsTransition.Hide();
        }
        else
        {
            animationsTransition.gameObject.SetActive(true);
            stageSelectEffectors.gameObject.SetActive(false);
            stageSettings.gameObject.SetActive(false);
            stageExport.gameObject.SetActive(false);
            nextButton.gameObject.SetActive(true);

            initialSet = true;
        }
        stageSelectAnimations.Configure(this);

        // There is no earlier stage, and GoBack ignores selectAnims in any case.
        backButton.desiredInteractableState = false;
    }

    /// <summary>
    /// reverse is true when arriving from settings through GoBack and false when arriving from the
    /// animations stage through GoNext; it picks which neighbouring transition is hidden.
    /// </summary>
    void SetStageSelectEffectors(bool reverse)
    {
        currentStage = Stage.selectEffectors;
        stageSelectEffectors.gameObject.SetActive(true);
        if(reverse)
        {
            settingsTransition.Hide();
            effectorsTransition.TransitionTo("reverse");
        }
        else
        {
            animationsTransition.Hide();
            effectorsTransition.Show();
        }
        stageSelectEffectors.Configure(this);
        UpdatePaginationIndication();
        backButton.desiredInteractableState = true;
        nextButton.gameObject.SetActive(true);
    }

    void SetStageSettings(bool reverse)
    {
        nextButton.gameObject.SetActive(true);
        currentStage = Stage.settings;
        stageSettings.gameObject.SetActive(true);
        if(reverse)
        {
            settingsTransition.TransitionTo("reverse");
            exportTransition.Hide();
        }
        else
        {
            effectorsTransition.Hide();
            settingsTransition.Show();
        }
        stageSettings.Configure(this);
        UpdatePaginationIndication();
        backButton.desiredInteractableState = true;
    }

    /// <summary>
    /// Reachable only forward from settings, so it always shows its own transition and hides
    /// settings; the next button is hidden because GoNext has no case for export.
    /// </summary>
    void SetStageExport()
    {
        currentStage = Stage.export;
        stageExport.gameObject.SetActive(true);
        exportTransition.Show();
        settingsTransition.Hide();
        stageExport.Configure(this);
        UpdatePaginationIndication();
        backButton.desiredInteractableState = true;
        nextButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Indicators are cumulative: the indicator for page N is shown once the wizard is at stage N
    /// or later. At the settings stage, for example, pages 2 and 3 are shown and page 4 is hidden;
    /// the first stage has no indicator of its own.
    /// </summary>
    void UpdatePaginationIndication()
    {
        switch (currentStage)
        {
            case Stage.selectAnims:
                page2Indication.Hide();
                page3Indication.Hide();
                page4Indication.Hide();
                break;
            case Stage.selectEffectors:
                if (!page2Indication.IsShown())
                    page2Indication.Show();
                page3Indication.Hide();
                page4Indication.Hide();
                break;
            case Stage.settings:
                if (!page2Indication.IsShown())
                    page2Indication.Show();
                if (!page3Indication.IsShown())
                    page3Indication.Show();
                page4Indication.Hide();
                break;
            case Stage.export:
                if (!page2Indication.IsShown())
                    page2Indication.Show();
                if (!page3Indication.IsShown())
                    page3Indication.Show();
                if (!page4Indication.IsShown())
                    page4Indication.Show();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// AnimationExportMenuSpawner handles this event by hiding the menu.
    /// </summary>
    public void Close()
    {
        EventsManager.Instance.SendEvent(new UIEvent_HideExportModal());
    }

    /// <summary>
    /// There is no case for export, so pressing next there does nothing; the button is hidden at
    /// that stage anyway.
    /// </summary>
    public void GoNext()
    {
        switch (currentStage)
        {
            case Stage.selectAnims:
                SetStageSelectEffectors(false);
                break;
            case Stage.selectEffectors:
                SetStageSettings(false);
                break;
            case Stage.settings:
                SetStageExport();
                break;
            default:
                break;
        }
    }

    public void GoBack()
    {
        switch (currentStage)
        {
            case Stage.selectAnims:
                break;
            case Stage.selectEffectors:
                SetStageSelectAnims();
                break;
            case Stage.settings:
                SetStageSelectEffectors(true);
                // Runs after SetStageSelectEffectors, so the next button is left interactable on
                // return to the effectors stage.
                if (!nextButton.desiredInteractableState)
                    nextButton.desiredInteractableState = true;
                break;
            case Stage.export:
                SetStageSettings(true);
                break;
            default:
                break;
        }
    }

}
