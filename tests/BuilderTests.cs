using System.Linq;
using System.Reflection;
using Ixdevia.Builder;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BuilderTests : SceneTest
{
    [Fact]
    public void AChapterPickedFromChapterSelectionRunsStepByStepToCompletion()
    {
        InstructionChapter chapter = PickChapter(0);
        MenuSpawner_ChapterSelection chapterSelection = UnityEngine.Object.FindObjectOfType<MenuSpawner_ChapterSelection>();
        Assert.False(chapterSelection.IsShown);
        Assert.Equal("Lay out the base parts", chapter.GetCurrentStep().stepName);

        // The next step button plays the wipe, which changes the step halfway through.
        NextStep();
        Assert.Equal("Screw the servo to the base", chapter.GetCurrentStep().stepName);
        Assert.Empty(ProjectProgressHelper.GetProjectProgress("SampleKit").completedChapters);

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
        Assert.Equal("Lay out the base plate, the servo and its two screws.", Text(stepText.GetClone(), "stepText"));

        NextStep();
        Assert.Equal("Screw the servo to the base plate with the two screws.", Text(stepText.GetClone(), "stepText"));
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void APartClickedShowsItsDetailsAsItsCellInTheChaptersListDoes()
    {
        InstructionChapter chapter = PickChapter(0);
        SelectableComponent servo = chapter.GetCurrentStep().GetComponentsInChildren<SelectableComponent>().First(c => c.ComponentDetails.componentName == "Servo");
        // The engine's call for a click on the part's collider.
        typeof(SelectableComponent).GetMethod("OnMouseUpAsButton", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(servo, null);
        EngineLoop.RunFrames(2);
        MenuSpawner_ComponentInfo info = UnityEngine.Object.FindObjectOfType<MenuSpawner_ComponentInfo>();
        Assert.Equal("On the base plate", Text(info.GetClone(), "locationText"));

        Menu_ChapterPartsCell screws = UnityEngine.Object.FindObjectOfType<MenuSpawner_ChapterParts>().GetClone().GetComponentsInChildren<Menu_ChapterPartsCell>()[2];
        Assert.Equal("2x Screw", Text(screws, "partNameText"));
        screws.HandleClick();
        EngineLoop.RunFrames(60);
        Assert.Equal("Screw", Text(info.GetClone(), "nameText"));
        Assert.Null(EngineLoop.LastException);
    }

    /// <summary>
    /// A chapter still running is left by its back button, as a user leaves it, so its step
    /// handler doesn't outlive the scene into the next test's.
    /// </summary>
    public override void Dispose()
    {
        ((Menu_ChapterBack)UnityEngine.Object.FindObjectOfType<MenuSpawner_ChapterBack>()?.GetClone())?.Back();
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
        EngineLoop.RunFrames(3);
        UnityEngine.Object.FindObjectOfType<MenuSpawner_ChapterSelection>().GetClone().GetComponentsInChildren<ChapterSelectionCell>()[index].Press();
        EngineLoop.RunFrames(2);
        return ProjectLoader.Instance.SelectedProject.GetCurrentChapter();
    }

    /// <summary>
    /// The next step button clicked, and its wipe played through.
    /// </summary>
    private static void NextStep()
    {
        ((Menu_NextStepButton)UnityEngine.Object.FindObjectOfType<MenuSpawner_NextStepButton>().GetClone()).HandleClick();
        EngineLoop.RunFrames(90);
    }
}
