using Newtonsoft.Json.Linq;

/// <summary>
/// Save version 10. The first commit keeps no record of a change to the file at this step (as
/// with versions 3 and 4), so the project passes on unchanged.
/// </summary>
public class VersionConverter_10 : BaseVersionConverter
{
    public const string VERSION = "10";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(JObject jObject)
    {

    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_11();
    }
}
