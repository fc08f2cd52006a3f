using System.IO;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using Xunit;

public class MediaImportTests : SceneTest
{

    [Fact]
    public void TheSameWavAddedTwiceIsRefused()
    {
        StartStudio();
        string wav = Path.Combine(dataFolder, "Hello.wav");
        AudioClipWavGenerator.Save(wav, AudioClip.Create("Hello", 800, 1, 8000, false));

        // What the media menu's add button does with each path the file dialog returns.
        MediaManager.Instance.AddMediaFromPath(new MediaPath(wav), null);
        EngineLoop.RunFrames(3);
        Assert.Null(EventsManager.Instance.GetLastSentEvent<UIEvent_ShowGenericModal>());
        MediaManager.Instance.AddMediaFromPath(new MediaPath(wav), null);
        EngineLoop.RunFrames(3);

        Assert.Single(MediaManager.Instance.mediaEffectors);
        Assert.Equal("Media Already Exists", EventsManager.Instance.GetLastSentEvent<UIEvent_ShowGenericModal>().modalData.titleText);
    }
}
