using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class ExportTests : SceneTest
{

    // The servo (pin 0, 1000-2000 us, home at the clip's start pose 0.2) and its one curve: 0.2 to
    // 0.9 of 8192 from 0 to 1000 ms.
    private const string Register = "rSVPin,0,1000,2000,3000,1200";
    private const string Curve = "sC,0,0,1000,1638,250,0,7373,-250,0";

    /// <summary>
    /// The clips menu's Export opens the wizard, whose Next goes through its stages (the settings
    /// stage as given) to the last, the format's stage.
    /// </summary>
    private static ExportAnimationStage_Export LastStage(Action<ExportAnimationStage_Settings> settings = null)
    {
        Menu<AnimationsMenuSpawner, AnimationsMenu>().HandleExportClicked();
        EngineLoop.RunFrames(2);
        AnimationExportMenu wizard = Menu<AnimationExportMenuSpawner, AnimationExportMenu>();
        wizard.GoNext();
        wizard.GoNext();
        settings?.Invoke(wizard.GetComponentInChildren<ExportAnimationStage_Settings>());
        wizard.GoNext();
        EngineLoop.RunFrames(2);
        return wizard.GetComponentInChildren<ExportAnimationStage_Export>();
    }

    /// <summary>
    /// The last stage's Export, its folder dialog answered with a new folder of the name.
    /// </summary>
    private string Export(ExportAnimationStage_Export stage, string name)
    {
        string folder = Directory.CreateDirectory(Path.Combine(dataFolder, name)).FullName;
        Crosstales.FB.FileBrowser.NextAnswer = folder;
        stage.Export();
        EngineLoop.RunFrames(2);
        return folder;
    }

    [Fact]
    public void AClipExportsAsCodeJsonAndCardFiles()
    {
        StartStudio();
        ServoClip();
        // The wizard starts at the code format, listing each driver's code size.
        ExportAnimationStage_Export stage = LastStage();
        ExportAnimationStage_ExportDriverCell driver = Assert.Single(stage.GetComponentsInChildren<ExportAnimationStage_ExportDriverCell>());
        Assert.Equal(new[] { "Default Driver", "0.1k" }, new[] { "driverName", "memSize" }.Select(label => Text(driver, label)));

        string code = File.ReadAllText(Path.Combine(Export(stage, "code"), "GeneratedCodeAnimations.cpp"));
        Assert.Contains("SETUP_DATA[] PROGMEM = \"" + Register + "\\n\";", code);
        Assert.Contains("ANIM_0_DATA0[] PROGMEM = \"" + Curve + "\\n", code);
        Assert.Contains("ANIM_0_CONFIG[] = {0, 0, 0, 0, 0, 0, 0, 0};", code);

        stage = LastStage();
        stage.SetFormatJSON(true);
        JToken json = JArray.Parse(File.ReadAllText(Path.Combine(Export(stage, "json"), "AnimationCommands.json")))[0];
        Assert.Equal("Default Driver", (string)json["Controller Name"]);
        Assert.Equal(Curve + "\n", (string)json["Animations"][0]["Animation Commands"]);

        stage = LastStage(settings => settings.HandlePlayOnStartToggle(true));
        stage.SetFormatSD(true);
        string card = Path.Combine(Export(stage, "sd"), "anim");
        Assert.StartsWith(Register + "\n", File.ReadAllText(Path.Combine(card, "setup", "data.txt")));
        Assert.StartsWith(Curve + "\n", File.ReadAllText(Path.Combine(card, "0", "data.txt")));
        Assert.StartsWith("name=Default Animation\nplayOnStart=1\n", File.ReadAllText(Path.Combine(card, "0", "config.txt")));
        Assert.Equal(StudioExportConfig.Format.sd, ProjectDefaults.Instance.defaults.lastExportedConfig.format);
    }

    [Fact]
    public void AClipOnADriverSamplingInstantPositionsExportsThemInTimeOrder()
    {
        StartStudio();
        // The driver's advanced settings switched to instant positions at a fixed rate; its warning closed.
        ConfigureDrivers().GetComponentInChildren<HardwareMenuDriverDetails_Advanced_CurveHandling>().HandleCurveStrategyChanged((int)DriverCurveStrategy.JITInstant);
        EngineLoop.RunFrames(2);
        Menu<GenericModalSpawner, Menu_GenericModal>().OnButtonOne();
        EngineLoop.RunFrames(2);
        ServoClip();

        ExportAnimationStage_Export stage = LastStage();
        stage.SetFormatJSON(true);
        JToken json = JArray.Parse(File.ReadAllText(Path.Combine(Export(stage, "json"), "AnimationCommands.json")))[0];
        string[] commands = ((string)json["Animations"][0]["Animation Commands"]).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.All(commands, c => Assert.StartsWith("sCI,0,", c));
        // Sampled every 33 ms, the servo's positions rise from 0.2 to 0.9 of 8192 in time order.
        int[] positions = commands.Select(c => int.Parse(c.Substring("sCI,0,".Length))).ToArray();
        Assert.Equal(positions.Order(), positions);
        Assert.InRange(positions[0], 1638, 1700);
        Assert.InRange(positions[^1], 7300, 7373);
    }

    [Fact]
    public void ACustomMotorOnADriverSendingSignalsExportsItsCurveInItsSignalRange()
    {
        StartStudio();
        ConfigureDrivers().GetComponentInChildren<HardwareMenuDriverDetails_Advanced_CurveHandling>().HandleDriverSignalPrecisionChanged((int)DriverSignalPrecision.Signal);
        EngineLoop.RunFrames(2);
        MotorClip(new CustomMotor());
        // 0.2 to 0.9 of the custom motor's 0 to 1000 signal.
        string code = File.ReadAllText(Path.Combine(Export(LastStage(), "code"), "GeneratedCodeAnimations.cpp"));
        Assert.Contains("ANIM_0_DATA0[] PROGMEM = \"sC,myMotor,0,1000,200,250,0,900,-250,0\\n", code);
    }

    [Fact]
    public void HardwareAudioExportsToTheCardWithTheHashOfItsWav()
    {
        StartStudio();
        // Half a second of a tone at 8 kHz, 16-bit mono, added through the media menu's Add Media.
        string wav = Path.Combine(dataFolder, "tone.wav");
        WriteWav(wav, 8000, Enumerable.Range(0, 4000).Select(i => (short)(Math.Sin(i * 0.05) * 12000)).ToList());
        ClickModeTab(ModeTabs.ModeType.Media);
        EngineLoop.RunFrames(2);
        MediaMenu menu = Menu<MediaMenuSpawner, MediaMenu>();
        Crosstales.FB.FileBrowser.NextAnswer = wav;
        menu.AddMedia();
        Assert.True(EngineLoop.RunUntil(() => MediaManager.Instance.mediaEffectors.Count == 1, 100));
        BotAudioEffector audio = (BotAudioEffector)MediaManager.Instance.mediaEffectors[0];
        // Played on the default driver, which reported an I2S audio module when it connected.
        audio.EnablePlayOnHardware();
        SerialCommsManager.Instance.GetMetaDataForController(audio.serialController).communicationTypeMetaData.sharedSerialAPIMetadata.audioKeyframeType = SharedCalveVanAPIMetaData.AudioKeyframeType.is2Audio;

        // The media menu's export button, then the modal's export to the card folder the user picks.
        menu.ExportAudioToHardware();
        EngineLoop.RunFrames(2);
        Crosstales.FB.FileBrowser.NextAnswer = dataFolder;
        UnityEngine.Object.FindObjectOfType<MenuSpawner_ExportAudioModal>().GetComponentInChildren<ExportAudioModal>().Export();
        EngineLoop.RunFrames(2);

        string card = Path.Combine(dataFolder, "audio", audio.GetSerialIdentifier());
        string hash = AudioHashUtility.GetAudioHash(audio.audioClip);
        Assert.Equal(hash, File.ReadAllText(card + "hash.txt"));
        Assert.StartsWith(hash, Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(card + ".wav"))).ToLowerInvariant());
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void TheAudioExportOpensOnANewProjectWithoutAnAudioDriver()
    {
        StartStudio();
        // The default driver has no I2S audio module, so the modal lists no driver.
        ClickModeTab(ModeTabs.ModeType.Media);
        EngineLoop.RunFrames(2);
        Menu<MediaMenuSpawner, MediaMenu>().ExportAudioToHardware();
        EngineLoop.RunFrames(2);
        Assert.True(Spawner<MenuSpawner_ExportAudioModal>().IsShown);
        Assert.False(Spawner<ExceptionPanelSpawner>().IsShown);
    }

    [Fact]
    public void ExportingOverAnEarlierExportWaitsForTheUsersOk()
    {
        StartStudio();
        ServoClip();
        string file = Path.Combine(Export(LastStage(), "code"), "GeneratedCodeAnimations.cpp");
        Assert.Null(EventsManager.Instance.GetLastSentEvent<UIEvent_ShowGenericModal>());

        Export(LastStage(settings => settings.HandlePlayOnStartToggle(true)), "code");
        Assert.Contains("ANIM_0_CONFIG[] = {0, 0,", File.ReadAllText(file));
        Confirm();
        Assert.Contains("ANIM_0_CONFIG[] = {1, 0,", File.ReadAllText(file));
    }
}
