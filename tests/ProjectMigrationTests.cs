/*
 * Checks that older project files are upgraded when opened. A version 9 file, whose driver port
 * settings sit on the driver itself, is opened in a running studio and read back through the
 * managers. The version converter is also tried directly on a file with no version and on one
 * newer than its steps.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BottangoLegacy;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class ProjectMigrationTests : SceneTest
{
    // A version 9 project as the save-version steps read it: a servo on a USB driver whose port
    // settings still sit on the driver itself, and a USB driver saved without them.
    private const string Version9 = @"{""$id"":""1"",""$type"":""ProjectHolder, Assembly-CSharp"",""saveVersion"":""9"",
        ""parts"":{""$id"":""2"",""$type"":""System.Collections.Generic.List`1[[PartHolder, Assembly-CSharp]], mscorlib"",""$values"":[
            {""$id"":""3"",""$type"":""PartHolder, Assembly-CSharp"",""part"":{""$id"":""4"",""$type"":""JalveVio.Bottango.Articulation.Servo, Assembly-CSharp"",""Name"":""Jaw"",
                ""serializedMotorHardwareConfiguration"":{""$id"":""8"",""$type"":""SerializedPinServoHardwareConfiguration, Assembly-CSharp"",""Pin"":6}}}]},
        ""serialControllerMetaDatas"":{""$id"":""5"",""$type"":""System.Collections.Generic.List`1[[SerialControllerMetaData, Assembly-CSharp]], mscorlib"",""$values"":[
            {""$id"":""6"",""$type"":""SerialControllerMetaData, Assembly-CSharp"",""Name"":""Jaw Driver"",""communicationType"":""Serial"",
             ""SearchQuery"":""usbmodem"",""UseExactPath"":false,""BaudRate"":57600,""signalRange"":""Int_32"",
             ""Effectors"":{""$id"":""7"",""$type"":""System.Collections.Generic.List`1[[IHardwareEffector, Assembly-CSharp]], mscorlib"",""$values"":[{""$ref"":""4""}]}},
            {""$id"":""9"",""$type"":""SerialControllerMetaData, Assembly-CSharp"",""Name"":""Spare Driver"",""communicationType"":""Serial""}]}}";

    [Fact]
    public void AVersion9FileOpensWithItsPartsAndPortSettings()
    {
        // The studio is started empty and the file is then opened into it.
        StartStudio();
        string file = Path.Combine(dataFolder, "Jaw.btngo");
        File.WriteAllText(file, Version9);
        Open(file);
        // The hardware tab draws the drivers' port settings.
        ClickModeTab(ModeTabs.ModeType.Driver);
        // Thirty frames run before asserting, so any exception from drawing the drivers shows up
        // in LastException.
        EngineLoop.RunFrames(30);

        Assert.Null(EngineLoop.LastException);
        Assert.Equal("Jaw", Assert.Single(PartDepot.Instance.GetAllParts()).Name);
        SerialControllerMetaData[] drivers = SerialCommsManager.Instance.GetAllControllers().Select(SerialCommsManager.Instance.GetMetaDataForController).ToArray();
        Assert.Equal(new[] { "Jaw Driver", "Spare Driver" }, drivers.Select(d => d.Name));
        USBPortConnectionMetaData port = drivers[0].communicationTypeMetaData.portConnectionMetaData;
        // The file's UseExactPath false must map to the Search strategy, and SearchQuery and
        // BaudRate must move from the driver into its port metadata.
        Assert.Equal(USBPortConnectionMetaData.PortStrategy.Search, port.portStrategy);
        Assert.Equal("usbmodem", port.SearchQuery);
        Assert.Equal(57600, port.BaudRate);
        // signalRange must move from the driver into the shared serial API metadata.
        Assert.Equal(MaxMotorSignalRange.Int_32, drivers[0].communicationTypeMetaData.sharedSerialAPIMetadata.signalRange);
        // The spare driver was saved without port settings, so its baud rate must come out as
        // 115200.
        Assert.Equal(115200, drivers[1].communicationTypeMetaData.portConnectionMetaData.BaudRate);
    }

    [Fact]
    public void FilesWithoutAVersionOrFromANewerOneAreLeftAlone()
    {
        // The converter gets only the v12→v13 and v13→v14 steps, along with the current version
        // and the key it reads the version from.
        VersionedProjectHolderConverter converter = new VersionedProjectHolderConverter(new List<CompositeJsonMigration>()
            { new BottangoLegacy.V12toV13.VersionMigration_v12_to_v13(), new BottangoLegacy.V13toV14.VersionMigration_v13_to_v14() },
            StudioSaveLoad.CURRENT_SAVE_VERSION, StudioSaveLoad.SAVE_VERSION_KEY);
        // Version 99 is newer than the converter's steps, so the object must come back with its
        // version unchanged.
        Assert.Equal("99", converter.Migrate(JObject.Parse("{\"saveVersion\":\"99\"}")).Value<string>("saveVersion"));
        // With no saveVersion key, no version is added, and the key still reads null.
        Assert.Null(converter.Migrate(JObject.Parse("{\"name\":\"x\"}")).Value<string>("saveVersion"));
    }
}
