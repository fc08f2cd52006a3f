using System;
using System.IO;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[Collection("Scene start")]
public class ExportTests : IDisposable, IEventResponder
{
    private GenericModalData shownModal;

    private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));

    // The servo (pin 0, 1000-2000 us, home at the clip's start pose 0.2) and its one curve: 0.2 to
    // 0.9 of 8192 from 0 to 1000 ms.
    private const string Register = "rSVPin,0,1000,2000,3000,1200";
    private const string Curve = "sC,0,0,1000,1638,250,0,7373,-250,0";

    public ExportTests()
    {
        Application.DataFolder = Directory.CreateDirectory(dataFolder).FullName;
    }

    public void Dispose()
    {
        EngineLoop.Shutdown();
        Application.DataFolder = null;
        if (Directory.Exists(dataFolder))
        {
            Directory.Delete(dataFolder, true);
        }
    }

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
        SmallProject.StartWithServoClip();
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

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ShowGenericModal show)
        {
            shownModal = show.modalData;
        }
    }

    [Fact]
    public void ExportingOverAnEarlierExportWaitsForTheUsersOk()
    {
        SmallProject.StartWithServoClip();
        EventsManager.Instance.RegisterResponder(this);
        StudioExportConfig config = new StudioExportConfig();
        config.AddClips(AnimationManager.Instance.animationClips);
        string file = Path.Combine(Export(config, StudioExportConfig.Format.code), "GeneratedCodeAnimations.cpp");
        Assert.Null(shownModal);

        config.playOnStart = false;
        Export(config, StudioExportConfig.Format.code);
        Assert.Contains("ANIM_0_CONFIG[] = {1, 1,", File.ReadAllText(file));
        shownModal.onButtonRightAction();
        Assert.Contains("ANIM_0_CONFIG[] = {0, 0,", File.ReadAllText(file));
    }
}
