using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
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

    private string Export(StudioExportConfig config, StudioExportConfig.Format format)
    {
        config.format = format;
        string folder = Directory.CreateDirectory(Path.Combine(dataFolder, format.ToString())).FullName;
        StudioExport.Build(config).Save(folder);
        return folder;
    }

    [Fact]
    public void AClipExportsAsCodeJsonAndCardFiles()
    {
        StartStudio();
        ServoClip();
        // What the export menu starts from when nothing was exported before.
        StudioExportConfig config = new StudioExportConfig();
        config.AddClips(AnimationManager.Instance.animationClips);

        string code = File.ReadAllText(Path.Combine(Export(config, StudioExportConfig.Format.code), "GeneratedCodeAnimations.cpp"));
        Assert.Contains("SETUP_DATA[] PROGMEM = \"" + Register + "\\n\";", code);
        Assert.Contains("ANIM_0_DATA0[] PROGMEM = \"" + Curve + "\\n", code);
        Assert.Contains("ANIM_0_CONFIG[] = {1, 1, 0, 0, 0, 0, 0, 0};", code);

        JToken driver = JArray.Parse(File.ReadAllText(Path.Combine(Export(config, StudioExportConfig.Format.json), "AnimationCommands.json")))[0];
        Assert.Equal("Default Driver", (string)driver["Controller Name"]);
        Assert.Equal(Curve + "\n", (string)driver["Animations"][0]["Animation Commands"]);

        string card = Path.Combine(Export(config, StudioExportConfig.Format.sd), "anim");
        Assert.StartsWith(Register + "\n", File.ReadAllText(Path.Combine(card, "setup", "data.txt")));
        Assert.StartsWith(Curve + "\n", File.ReadAllText(Path.Combine(card, "0", "data.txt")));
        Assert.StartsWith("name=Default Animation\nplayOnStart=1\n", File.ReadAllText(Path.Combine(card, "0", "config.txt")));
        Assert.Equal(StudioExportConfig.Format.sd, ProjectDefaults.Instance.defaults.lastExportedConfig.format);
    }

    [Fact]
    public void HardwareAudioExportsToTheCardWithTheHashOfItsWav()
    {
        StartStudio();
        // Half a second of a tone at 8 kHz, 16-bit mono, added as the media menu's Add Media does.
        string wav = Path.Combine(dataFolder, "tone.wav");
        WriteWav(wav, 8000, Enumerable.Range(0, 4000).Select(i => (short)(Math.Sin(i * 0.05) * 12000)).ToList());
        MediaManager.Instance.AddMediaFromPath(new MediaPath(wav), null);
        Assert.True(EngineLoop.RunUntil(() => MediaManager.Instance.mediaEffectors.Count == 1, 100));
        BotAudioEffector audio = (BotAudioEffector)MediaManager.Instance.mediaEffectors[0];
        // Played on the default driver, which reported an I2S audio module when it connected.
        audio.EnablePlayOnHardware();
        SerialCommsManager.Instance.GetMetaDataForController(audio.serialController).communicationTypeMetaData.sharedSerialAPIMetadata.audioKeyframeType = SharedCalveVanAPIMetaData.AudioKeyframeType.is2Audio;

        // The media menu's export button, then the modal's export to the card folder the user picks.
        EventsManager.Instance.SendEvent(new UIEvent_ShowExportAudioModal());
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
    public void ExportingOverAnEarlierExportWaitsForTheUsersOk()
    {
        StartStudio();
        ServoClip();
        StudioExportConfig config = new StudioExportConfig();
        config.AddClips(AnimationManager.Instance.animationClips);
        string file = Path.Combine(Export(config, StudioExportConfig.Format.code), "GeneratedCodeAnimations.cpp");
        Assert.Null(EventsManager.Instance.GetLastSentEvent<UIEvent_ShowGenericModal>());

        config.playOnStart = false;
        Export(config, StudioExportConfig.Format.code);
        Assert.Contains("ANIM_0_CONFIG[] = {1, 1,", File.ReadAllText(file));
        Confirm();
        Assert.Contains("ANIM_0_CONFIG[] = {0, 0,", File.ReadAllText(file));
    }
}
