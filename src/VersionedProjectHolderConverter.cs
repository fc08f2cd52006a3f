using System;
using System.Collections.Generic;
using BottangoLegacy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads a ProjectHolder from any save version the migrations cover: the JSON is raised one version
/// at a time to the current one, then read as usual. Writing is left to the serializer.
/// </summary>
public class VersionedProjectHolderConverter : JsonConverter
{
    private readonly List<CompositeJsonMigration> migrations;
    private readonly int currentVersion;
    private readonly string versionKey;

    [ThreadStatic]
    private static bool reading;

    public VersionedProjectHolderConverter(List<CompositeJsonMigration> migrations, int currentVersion, string versionKey)
    {
        this.migrations = migrations;
        this.currentVersion = currentVersion;
        this.versionKey = versionKey;
    }

    public override bool CanWrite { get { return false; } }

    /// <summary>
    /// False while this converter reads, so the inner read of the migrated JSON is a plain one.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return !reading && typeof(ProjectHolder).IsAssignableFrom(objectType);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }
        JObject root = JObject.Load(reader);
        root = Migrate(root);

        reading = true;
        try
        {
            return serializer.Deserialize(root.CreateReader(), objectType);
        }
        finally
        {
            reading = false;
        }
    }

    /// <summary>
    /// Runs every migration whose FromVersion is the file's version, in turn, and stamps the
    /// version reached. A file with no version, or from a newer version, is left as it is.
    /// </summary>
    public JObject Migrate(JObject root)
    {
        if (!int.TryParse(root.Value<string>(versionKey), out int version))
        {
            return root;
        }

        int nextId = GetHighestId(root) + 1;
        Func<int> getNextID = () => nextId++;

        bool migrated = true;
        while (version < currentVersion && migrated)
        {
            migrated = false;
            foreach (var migration in migrations)
            {
                if (migration.FromVersion == version)
                {
                    root = migration.Migrate(root, getNextID);
                    version = migration.ToVersion;
                    root[versionKey] = version.ToString();
                    migrated = true;
                    break;
                }
            }
        }
        return root;
    }

    private static int GetHighestId(JToken token)
    {
        int highest = 0;
        foreach (var property in (token as JContainer).Descendants())
        {
            if (property is JProperty jProperty && (jProperty.Name == "$id" || jProperty.Name == "$ref")
                && int.TryParse(jProperty.Value.ToString(), out int id) && id > highest)
            {
                highest = id;
            }
        }
        return highest;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException("Projects are written by the serializer itself");
    }
}
