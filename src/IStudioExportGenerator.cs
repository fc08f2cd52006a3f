/// <summary>
/// Export generator with Build from a config and Save given an opened file path.
/// </summary>
public interface IStudioExportGenerator
{
    void Build(StudioExportConfig exportConfig);
    void Save(string openedFilePath);
}
