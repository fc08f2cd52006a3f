/*
 * Drives the builder scene through its own menus and checks the instruction chapters it runs.
 * Every test starts through PickChapter, which loads the scene and presses a cell in chapter
 * selection, then advances with the next step button and reads step names, menu texts, part
 * positions, selection events and saved project progress. StartStepKindsStep builds on PickChapter
 * to jump into a given step of the third chapter, and ResumeToTheEnd holds the shared
 * resume-then-complete sequence. Dispose leaves any running chapter by its back button before the
 * base teardown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixdevia.Builder;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class BuilderTests : SceneTest
{
    [Fact]
    public void AChapterPickedFromChapterSelectionRunsStepByStepToCompletion()
    {
        // Chapter 0 is the "base" chapter. Picking it hides chapter selection and begins its first
        // step.
        InstructionChapter chapter = PickChapter(0);
        MenuSpawner_ChapterSelection chapterSelection = UnityEngine.Object.FindObjectOfType<MenuSpawner_ChapterSelection>();
        Assert.False(chapterSelection.IsShown);
        Assert.Equal("Lay out the base parts", chapter.GetCurrentStep().stepName);

        // The next step button plays the wipe, which changes the step halfway through.
        NextStep();
        Assert.Equal("Screw the servo to the base", chapter.GetCurrentStep().stepName);
        // Nothing is recorded as completed while the chapter is still running.
        Assert.Empty(ProjectProgressHelper.GetProjectProgress("SampleKit").completedChapters);

        // The second click past the screwing step ends the chapter. Its key is then saved in the
        // project's progress, and chapter selection returns.
        NextStep();
        NextStep();
        Assert.Equal(new[] { "base" }, ProjectProgressHelper.GetProjectProgress("SampleKit").completedChapters);
        Assert.True(chapterSelection.IsShown);
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void EachStepShowsItsTextInTheStepTextMenu()
    {
        PickChapter(0);
        MenuSpawner_StepText stepText = UnityEngine.Object.FindObjectOfType<MenuSpawner_StepText>();
        // Text reads the named text child of the menu's clone, which is refreshed on each step
        // change.
        Assert.Equal("Lay out the base plate, the servo and its two screws.", Text(stepText.GetClone(), "stepText"));

        NextStep();
        Assert.Equal("Screw the servo to the base plate with the two screws.", Text(stepText.GetClone(), "stepText"));
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void TheScrubbableAnimationPausesAtItsBeatAndTheNextButtonPlaysItToItsEnd()
    {
        InstructionChapter chapter = StartStepKindsStep(0);
        InstructionStep_ScrubbableAnimation step = (InstructionStep_ScrubbableAnimation)chapter.GetCurrentStep();
        Transform screw = step.transform.Find("Screw");
        // Waits up to 90 frames for the animation to reach its pause.
        Assert.True(EngineLoop.RunUntil(() => step.paused, 90));
        // Held at 1 s of its 2: a second later it would have played through.
        EngineLoop.RunFrames(60);
        // The screw, at rest one unit up, is held on its way down.
        Assert.True(screw.localPosition != Vector3.up);
        // The resume must finish within 70 frames. By then the screw is back at rest and turned.
        ResumeToTheEnd(chapter, step, 70, "Watch the servo turn", () => Assert.True(screw.localPosition == Vector3.up && screw.localRotation != Quaternion.identity));
    }

    [Fact]
    public void TheProceduralBeatsStepPlaysItsNextGroupOnResume()
    {
        InstructionChapter chapter = StartStepKindsStep(3);
        InstructionStep_ProceduralSubbeats step = (InstructionStep_ProceduralSubbeats)chapter.GetCurrentStep();
        MenuSpawner_ProceduralSubbeats beats = UnityEngine.Object.FindObjectOfType<MenuSpawner_ProceduralSubbeats>();
        Assert.True(EngineLoop.RunUntil(() => beats.IsShown, 60));
        // The menu shows one cell per sub-beat group of the step.
        Assert.Equal(3, beats.GetClone().GetComponentsInChildren<ProceduralSubbeatCell>().Length);
        EngineLoop.RunFrames(40);
        Transform second = step.transform.Find("Screw 2");
        Vector3 rest = second.localPosition;

        // A single frame after the click, the second group has begun: desiredSubbeat is 1, and
        // Screw 2 has left its rest while Screw 3 sits one unit to its right. Forty frames later,
        // Screw 2 has settled back at rest.
        ClickNextStep();
        EngineLoop.RunFrame();
        Assert.Equal(1, step.desiredSubbeat);
        Assert.True(second.localPosition != rest);
        Assert.True(step.transform.Find("Screw 3").localPosition == rest + Vector3.right);
        EngineLoop.RunFrames(40);
        Assert.True(second.localPosition == rest);
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void ABeatSelectingAPartWithItsChildrenSelectsItOnceOnEachVisit()
    {
        InstructionStep_ProceduralSubbeats step = (InstructionStep_ProceduralSubbeats)StartStepKindsStep(3).GetCurrentStep();
        MenuSpawner_ProceduralSubbeats beats = UnityEngine.Object.FindObjectOfType<MenuSpawner_ProceduralSubbeats>();
        Assert.True(EngineLoop.RunUntil(() => beats.IsShown, 60));
        // A selectable part is added at runtime, with blank details, so that the first sub-beat
        // has something to select.
        SelectableComponent servo = step.transform.Find("Servo").gameObject.AddComponent<SelectableComponent>();
        servo.ComponentDetails = ScriptableObject.CreateInstance<SelectableComponentDetails>();
        InstructionStepSubBeat first = step.subBeatContainers[0];
        first.hasSelection = true;
        // With getAllChildren set, the children gathered on each visit must not be appended to the
        // beat's list. The Single check below catches a list that grows.
        first.getAllChildren = true;
        first.components = new List<SelectableComponent> { servo };
        List<SelectableComponent> selected = null;
        System.Action<Event_SelectableComponentGroupSelectionArguments> record = args => selected = args.components;
        Event_SelectableComponentGroupSelection.onEventFired += record;
        ProceduralSubbeatCell[] cells = beats.GetClone().GetComponentsInChildren<ProceduralSubbeatCell>();
        // Clicking cell 1 and then cell 0 re-enters the first sub-beat. Each entry must fire the
        // group selection with exactly the servo.
        for (int visit = 0; visit < 2; visit++)
        {
            cells[1].HandleClick();
            EngineLoop.RunFrame();
            cells[0].HandleClick();
            EngineLoop.RunFrame();
            Assert.Equal(new[] { servo }, selected);
        }
        // The event is static, so the handler is removed before later tests could fire it.
        Event_SelectableComponentGroupSelection.onEventFired -= record;
        Assert.Single(first.components);
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void APartClickedShowsItsDetailsAsItsCellInTheChaptersListDoes()
    {
        InstructionChapter chapter = PickChapter(0);
        // First throws if the chapter's first step has no part named "Servo".
        SelectableComponent servo = chapter.GetCurrentStep().GetComponentsInChildren<SelectableComponent>().First(c => c.ComponentDetails.componentName == "Servo");
        // The engine's call for a click on the part's collider.
        typeof(SelectableComponent).GetMethod("OnMouseUpAsButton", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(servo, null);
        // Two frames let the component info menu show the clicked part.
        EngineLoop.RunFrames(2);
        MenuSpawner_ComponentInfo info = UnityEngine.Object.FindObjectOfType<MenuSpawner_ComponentInfo>();
        Assert.Equal("On the base plate", Text(info.GetClone(), "locationText"));

        // The third cell lists the two screws as a single entry.
        Menu_ChapterPartsCell screws = UnityEngine.Object.FindObjectOfType<MenuSpawner_ChapterParts>().GetClone().GetComponentsInChildren<Menu_ChapterPartsCell>()[2];
        Assert.Equal("2x Screw", Text(screws, "partNameText"));
        screws.HandleClick();
        EngineLoop.RunFrames(60);
        Assert.Equal("Screw", Text(info.GetClone(), "nameText"));
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void TheVideoStepShowsItsVideoPausesResumesAndCompletesAtItsEnd()
    {
        InstructionChapter chapter = StartStepKindsStep(4);
        InstructionStep_ScrubbableVideo step = (InstructionStep_ScrubbableVideo)chapter.GetCurrentStep();
        MenuSpawner_VideoPlayer videoMenu = UnityEngine.Object.FindObjectOfType<MenuSpawner_VideoPlayer>();
        // The video renders into the menu's image. The true argument finds the image even while it
        // is inactive.
        Assert.Same(step.videoPlayer.targetTexture, videoMenu.GetClone().GetComponentInChildren<RawImage>(true).texture);

        // Paused, resumed and paused again: held past its end, the resume plays it out.
        ClickNextStep();
        ClickNextStep();
        ClickNextStep();
        // 150 frames run the video past its end while it is held.
        EngineLoop.RunFrames(150);
        ResumeToTheEnd(chapter, step, 150, "Turn the view");
    }

    [Fact]
    public void ATutorialStepBecomesReadyOnACameraDrag()
    {
        BaseInstructionStep step = StartStepKindsStep(5).GetCurrentStep();
        EngineLoop.RunFrames(5);
        Assert.False(step.Ready);

        // Holding the mouse button while moving the X axis is a camera drag, and one frame of it
        // is enough to make the step ready.
        Input.PressKey(KeyCode.Mouse0);
        Input.SetAxis("Mouse X", 0.5f);
        EngineLoop.RunFrame();
        Assert.True(step.Ready);
        Assert.Null(EngineLoop.LastException);
    }

    /// <summary>
    /// A chapter still running is left by its back button, the way a user leaves the builder (from
    /// chapter selection), so its handlers go with it.
    /// </summary>
    public override void Dispose()
    {
        // Tests that never loaded the builder find no back button, and a hidden button means no
        // chapter is running.
        MenuSpawner_ChapterBack back = UnityEngine.Object.FindObjectOfType<MenuSpawner_ChapterBack>();
        if (back != null && back.IsShown)
        {
            ((Menu_ChapterBack)back.GetClone()).Back();
        }
        base.Dispose();
    }

    /// <summary>
    /// The builder started as the player starts it, the chapter's cell pressed in chapter selection
    /// and its first step begun.
    /// </summary>
    private static InstructionChapter PickChapter(int index)
    {
        SceneManager.SetActiveScene(BuilderSceneStart.SCENE_NAME, BuilderSceneStart.BUILD_INDEX);
        BuilderSceneStart.Load();
        // Three frames let the scene's menus spawn before a cell is pressed.
        EngineLoop.RunFrames(3);
        UnityEngine.Object.FindObjectOfType<MenuSpawner_ChapterSelection>().GetClone().GetComponentsInChildren<ChapterSelectionCell>()[index].Press();
        EngineLoop.RunFrames(2);
        // The chapter comes from the project the loader selected, so it is the one the pressed
        // cell started.
        return ProjectLoader.Instance.SelectedProject.GetCurrentChapter();
    }

    /// <summary>
    /// The next step button clicked, and its wipe played through.
    /// </summary>
    private static void NextStep()
    {
        ClickNextStep();
        // Ninety frames play the whole wipe. The step changes halfway through it.
        EngineLoop.RunFrames(90);
    }

    private static void ClickNextStep()
    {
        ((Menu_NextStepButton)UnityEngine.Object.FindObjectOfType<MenuSpawner_NextStepButton>().GetClone()).HandleClick();
    }

    /// <summary>
    /// The step kinds chapter picked and, past the first, the step picked from the step list;
    /// returns the running chapter.
    /// </summary>
    private static InstructionChapter StartStepKindsStep(int step)
    {
        InstructionChapter chapter = PickChapter(2);
        // Step 0 is already begun by PickChapter, so the step list is used only for later steps.
        if (step > 0)
        {
            ((Menu_StepSelection)UnityEngine.Object.FindObjectOfType<MenuSpawner_StepSelection>().GetClone()).SetStep(step);
            // The jump is asynchronous, so the chapter's index is polled for up to 60 frames.
            Assert.True(EngineLoop.RunUntil(() => chapter.GetCurrentStepIndex() == step, 60));
        }
        return chapter;
    }

    /// <summary>
    /// The held step is resumed by the next step button, becomes ready within the frames, and the
    /// button then completes it: the named step follows. The check, if any, is made once it is ready.
    /// </summary>
    private static void ResumeToTheEnd(InstructionChapter chapter, BaseInstructionStep step, int frames, string nextStepName, System.Action ready = null)
    {
        // The step must still be held. Otherwise the first click would complete it instead of
        // resuming it.
        Assert.False(step.Ready);
        ClickNextStep();
        Assert.True(EngineLoop.RunUntil(() => step.Ready, frames));
        ready?.Invoke();
        // The second click completes the ready step, and 40 frames let the chapter switch to the
        // next one.
        ClickNextStep();
        EngineLoop.RunFrames(40);
        Assert.Equal(nextStepName, chapter.GetCurrentStep().stepName);
        Assert.Null(EngineLoop.LastException);
    }
}
