using System.IO;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Xunit;

[CollectionDefinition("Scene start", DisableParallelization = true)]
public class SceneStartTests : SceneTest
{
    private static string[] DriverNames()
    {
        return SerialCommsManager.Instance.GetAllControllers().Select(c => SerialCommsManager.Instance.GetMetaDataForController(c).Name).ToArray();
    }

    [Fact]
    public void StudioStartsWithANewProject()
    {
        StartStudio();

        Assert.Equal(new[] { "Default Driver" }, DriverNames());
        BotAnimationClip clip = Assert.Single(AnimationManager.Instance.animationClips);
        Assert.Same(clip, AnimationManager.Instance.selectedAnimationClip);
    }

    [Fact]
    public void SavedProjectOpensThroughTheStart()
    {
        StartStudio();
        SerialCommsManager.Instance.CreateController("Second Driver");
        AnimationManager.Instance.selectedAnimationClip.name = "Walk";
        string file = Path.Combine(dataFolder, "Saved.btngo");
        Crosstales.FB.FileBrowser.NextAnswer = file;
        StudioSaveLoad.SerializeProject(true);
        Assert.True(File.Exists(file));
        EngineLoop.Shutdown();

        StartStudio(file);

        Assert.Equal(file, StudioSaveLoad.FilePath);
        Assert.Equal(new[] { "Default Driver", "Second Driver" }, DriverNames());
        Assert.Equal("Walk", Assert.Single(AnimationManager.Instance.animationClips).name);
    }
}
