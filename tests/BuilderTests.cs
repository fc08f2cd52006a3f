using System;
using System.IO;
using Ixdevia.Builder;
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

    [Fact]
    public void AChapterIsBuiltStepByStepAndKeptAsCompleted()
    {
        SceneManager.SetActiveScene(BuilderSceneStart.SCENE_NAME, BuilderSceneStart.BUILD_INDEX);
        BuilderSceneStart.Load();
        EngineLoop.RunFrames(3);
        InstructionProject project = ProjectLoader.Instance.SelectedProject;
        Assert.Equal(2, project.chapters.Count);

        // What a chapter cell's press, and then the wipe between steps, do.
        project.StartChapter(project.chapters[0]);
        InstructionChapter chapter = project.GetCurrentChapter();
        Assert.Equal("Lay out the base parts", chapter.GetCurrentStep().stepName);
        BaseInstructionStep current = chapter.GetCurrentStep(true);
        Event_StepCompletedClear.CastEvent(new Event_StepCompletedClearArguments(current, chapter.GetStepAfterStep(current)));
        EngineLoop.RunFrames(2);
        Assert.Equal("Screw the servo to the base", chapter.GetCurrentStep().stepName);
        Assert.Empty(ProjectProgressHelper.GetProjectProgress("SampleKit").completedChapters);

        project.EndCurrentChapter(true);
        Assert.Equal(new[] { "base" }, ProjectProgressHelper.GetProjectProgress("SampleKit").completedChapters);
        Assert.Null(EngineLoop.LastException);
    }
}
