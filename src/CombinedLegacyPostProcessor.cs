/// <summary>
/// Runs after a project of save version 8 or older has been read, for fixes that need the
/// deserialized objects rather than the JSON: it notes the old version in the log; the JSON steps
/// (VersionConverter_*) have already raised the file.
/// </summary>
public class CombinedLegacyPostProcessor
{
    public void Run(ProjectHolder projectHolder, int saveVersion)
    {
        CalveVan.Utils.Log("Read a legacy project of save version " + saveVersion + " with " + projectHolder.parts.Count + " parts", CalveVan.LogLevel.Info);
    }
}
