using System.Collections.Generic;
using BottangoLegacy;
using Newtonsoft.Json.Linq;
using Xunit;

public class ProjectMigrationTests
{
    private static VersionedProjectHolderConverter Converter()
    {
        List<CompositeJsonMigration> migrations = new List<CompositeJsonMigration>()
            { new BottangoLegacy.V12toV13.VersionMigration_v12_to_v13(), new BottangoLegacy.V13toV14.VersionMigration_v13_to_v14() };
        return new VersionedProjectHolderConverter(migrations, StudioSaveLoad.CURRENT_SAVE_VERSION, StudioSaveLoad.SAVE_VERSION_KEY);
    }

    [Fact]
    public void AnOlderFileIsRaisedStepByStepToTheCurrentVersion()
    {
        JObject project = JObject.Parse("{\"saveVersion\":\"12\",\"name\":\"arm\",\"$id\":\"1\"}");
        JObject migrated = Converter().Migrate(project);
        Assert.Equal(StudioSaveLoad.CURRENT_SAVE_VERSION.ToString(), migrated.Value<string>("saveVersion"));
        Assert.Equal("arm", migrated.Value<string>("name"));
    }

    [Fact]
    public void FilesWithoutAVersionOrFromANewerOneAreLeftAlone()
    {
        Assert.Equal("99", Converter().Migrate(JObject.Parse("{\"saveVersion\":\"99\"}")).Value<string>("saveVersion"));
        Assert.Null(Converter().Migrate(JObject.Parse("{\"name\":\"x\"}")).Value<string>("saveVersion"));
    }
}
