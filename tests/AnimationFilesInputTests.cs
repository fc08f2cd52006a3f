/*
 * Drives the studio through its UI on the rig set up by the base class and checks what animation
 * and media input leave behind. A colour keyframe must still be on the clip's track after enough
 * frames for an autosave. A new clip must take its typed length, and the timeline ruler must show
 * it. One media file picked under two path spellings must be imported only once.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using Xunit;

public class AnimationFilesInputTests : JointRig
{
    [Fact]
    public void AnAutosaveKeepsAColourKey()
    {
        ColorEventCaster caster = Spawn(new ColorEventCaster());
        ClickModeTab(ModeTabs.ModeType.Animate);
        // The jog event carrying a red target for the caster's driver is the only input; the
        // assertion reads the colour back from the selected clip's track for that caster.
        EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(new List<IAnimatableDriverTarget> { ColorDriverTargetUtil.ColorToDimensionalTarget(Color.red, caster.GetAnimatableDriver()) }));
        // Past the 2 s autosave.
        EngineLoop.RunFrames(150);

        BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(caster);
        Assert.Equal(Color.red, ColorDriverTargetUtil.DimensionalTargetToColor(track.GetDriverTarget(0) as DimensionalMovementDriverTarget));
    }

    [Fact]
    public void ANewClipTakesItsTypedLength()
    {
        ClickModeTab(ModeTabs.ModeType.Animate);
        Menu<AnimationsMenuSpawner, AnimationsMenu>().HandleCreateClicked();
        EngineLoop.RunFrames(2);
        EditAnimationClipModal modal = Menu<EditAnimationClipModalSpawner, EditAnimationClipModal>();
        // The typed length is in seconds: the 4 typed here becomes 4000 ms in the assertion below.
        Type(modal.transform.Find("inputS").GetComponent<StudioIntInputField>().inputField, "4");
        modal.Submit();

        Assert.Equal(4000, AnimationManager.Instance.selectedAnimationClip.DurationInMS);
        // The ruler ends at the new clip's end, not the default clip's 10 s.
        TimeStampView ruler = Menu<AnimationPanelSpawner, AnimationPanel>().GetComponentInChildren<TimeStampView>();
        // Empty labels are skipped, so the last label with text is the ruler's final tick; 4000 ms
        // must show there as 4:00.
        Assert.Equal("4:00", ruler.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Last(t => t.text != "").text);
    }

    [Fact]
    public void TheSameMediaSpelledTwoWaysImportsOnce()
    {
        ClickModeTab(ModeTabs.ModeType.Media);
        EngineLoop.RunFrames(2);
        string media = Directory.CreateDirectory(Path.Combine(dataFolder, "media")).FullName;
        AudioClipWavGenerator.Save(Path.Combine(media, "stereo.wav"), AudioClip.Create("stereo", 800, 2, 8000, false));
        MediaMenu menu = Menu<MediaMenuSpawner, MediaMenu>();
        // The second spelling adds a "." segment, so the two strings differ while naming the same
        // file; each pick goes through AddMedia, with three frames run after it.
        foreach (string spelling in new[] { Path.Combine(media, "stereo.wav"), Path.Combine(media, ".", "stereo.wav") })
        {
            Crosstales.FB.FileBrowser.NextAnswer = spelling;
            menu.AddMedia();
            EngineLoop.RunFrames(3);
        }

        Assert.Single(MediaManager.Instance.mediaEffectors);
        // The repeated pick must raise the generic modal instead of adding a second effector.
        Assert.Equal("Media Already Exists", EventsManager.Instance.GetLastSentEvent<UIEvent_ShowGenericModal>().modalData.titleText);
    }
}
