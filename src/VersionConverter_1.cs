using Newtonsoft.Json.Linq;

/// <summary>
/// Save version 1: the file passes on to the next step unchanged.
/// </summary>
public class VersionConverter_1 : BaseVersionConverter
{
    public const string VERSION = "1";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(JObject jObject)
    {

    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_2();
    }
}
