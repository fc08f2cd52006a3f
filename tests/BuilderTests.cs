using System;
using System.IO;
using System.Linq;
using Ixdevia.Builder;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Scene start")]
public class BuilderTests : IDisposable
{
    private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "builder-" + Guid.NewGuid().ToString("N"));

    public BuilderTests()
    {
        Application.DataFolder = Directory.CreateDirectory(dataFolder).FullName;
    }

    public void Dispose()
    {
        EngineLoop.Shutdown();
        Application.DataFolder = null;
        Directory.Delete(dataFolder, true);
    }

    private static InstructionChapter Chapter => ProjectLoader.Instance.SelectedProject.GetCurrentChapter();

    /// <summary>
    /// The next-step button's click, then the wipe that changes the step.
    /// </summary>
    private static void Next()
    {
        UnityEngine.Object.FindObjectOfType<Menu_NextStepButton>().HandleClick();
        EngineLoop.RunFor(1);
    }

    [Fact]
    public void AChapterIsBuiltStepByStepAndKeptAsCompleted()
    {
        SceneManager.SetActiveScene(BuilderSceneStart.SCENE_NAME, BuilderSceneStart.BUILD_INDEX);
        BuilderSceneStart.Load();
        EngineLoop.RunFrames(3);
        ChapterSelectionCell[] cells = UnityEngine.Object.FindObjectsOfType<ChapterSelectionCell>();
        Assert.Equal(2, cells.Length);
        cells.Single(c => c.GetComponentsInChildren<TextMeshProUGUI>(true).Any(t => t.text == "Base")).Press();
        EngineLoop.RunFrames(2);
        Assert.Equal("Lay out the base parts", Chapter.GetCurrentStep().stepName);

        Next();
        Assert.Equal("Screw the servo to the base", Chapter.GetCurrentStep().stepName);
        UnityEngine.Object.FindObjectOfType<Menu_StepSelection>().SetStep(0);
        EngineLoop.RunFor(1);
        Assert.Equal(0, Chapter.GetCurrentStepIndex());

        Next();
        Next();
        Assert.Equal("Fit the servo horn", Chapter.GetCurrentStep().stepName);
        Assert.Empty(ProjectProgressHelper.GetProjectProgress("SampleKit").completedChapters);
        Next();

        Assert.Equal(new[] { "base" }, ProjectProgressHelper.GetProjectProgress("SampleKit").completedChapters);
        Assert.Null(UnityEngine.Object.FindObjectOfType<Menu_NextStepButton>());
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<ChapterSelectionCell>().Length);
        Assert.Null(EngineLoop.LastException);
    }
}
