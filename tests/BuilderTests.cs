using Ixdevia.Builder;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BuilderTests : SceneTest
{
    [Fact]
    public void AChapterPickedFromChapterSelectionRunsStepByStepToCompletion()
    {
        SceneManager.SetActiveScene(BuilderSceneStart.SCENE_NAME, BuilderSceneStart.BUILD_INDEX);
        BuilderSceneStart.Load();
        EngineLoop.RunFrames(3);
        MenuSpawner_ChapterSelection chapterSelection = UnityEngine.Object.FindObjectOfType<MenuSpawner_ChapterSelection>();
        Assert.True(chapterSelection.IsShown);

        chapterSelection.GetClone().GetComponentsInChildren<ChapterSelectionCell>()[0].Press();
        EngineLoop.RunFrames(2);
        Assert.False(chapterSelection.IsShown);
        InstructionChapter chapter = ProjectLoader.Instance.SelectedProject.GetCurrentChapter();
        Assert.Equal("Lay out the base parts", chapter.GetCurrentStep().stepName);

        // The next step button plays the wipe, which changes the step halfway through.
        MenuSpawner_NextStepButton nextStep = UnityEngine.Object.FindObjectOfType<MenuSpawner_NextStepButton>();
        ((Menu_NextStepButton)nextStep.GetClone()).HandleClick();
        EngineLoop.RunFrames(90);
        Assert.Equal("Screw the servo to the base", chapter.GetCurrentStep().stepName);
        Assert.Empty(ProjectProgressHelper.GetProjectProgress("SampleKit").completedChapters);

        for (int i = 0; i < 2; i++)
        {
            ((Menu_NextStepButton)nextStep.GetClone()).HandleClick();
            EngineLoop.RunFrames(90);
        }
        Assert.Equal(new[] { "base" }, ProjectProgressHelper.GetProjectProgress("SampleKit").completedChapters);
        Assert.True(chapterSelection.IsShown);
        Assert.Null(EngineLoop.LastException);
    }
}
