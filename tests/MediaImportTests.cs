using System;
using System.IO;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Scene start")]
public class MediaImportTests : IDisposable, IEventResponder
{
    private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "media-" + Guid.NewGuid().ToString("N"));
    private GenericModalData shownModal;

    public MediaImportTests()
    {
        Application.DataFolder = Directory.CreateDirectory(dataFolder).FullName;
    }

    public void Dispose()
    {
        EngineLoop.Shutdown();
        Application.DataFolder = null;
        Directory.Delete(dataFolder, true);
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ShowGenericModal show)
        {
            shownModal = show.modalData;
        }
    }

    [Fact]
    public void TheSameWavAddedTwiceIsRefused()
    {
        SceneManager.SetActiveScene(StudioSceneStart.SCENE_NAME, StudioSceneStart.BUILD_INDEX);
        StudioSceneStart.Load();
        EngineLoop.RunFrames(3);
        EventsManager.Instance.RegisterResponder(this);
        string wav = Path.Combine(dataFolder, "Hello.wav");
        AudioClipWavGenerator.Save(wav, AudioClip.Create("Hello", 800, 1, 8000, false));

        // What the media menu's add button does with each path the file dialog returns.
        MediaManager.Instance.AddMediaFromPath(new MediaPath(wav), null);
        EngineLoop.RunFrames(3);
        Assert.Null(shownModal);
        MediaManager.Instance.AddMediaFromPath(new MediaPath(wav), null);
        EngineLoop.RunFrames(3);

        Assert.Single(MediaManager.Instance.mediaEffectors);
        Assert.Equal("Media Already Exists", shownModal.titleText);
    }
}
