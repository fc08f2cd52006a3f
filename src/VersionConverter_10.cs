using Newtonsoft.Json.Linq;

/// <summary>
/// Save version 10: the file passes on to the next step unchanged.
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
