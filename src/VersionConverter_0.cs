using Newtonsoft.Json.Linq;

/// <summary>
/// Save version 0: the file passes on to the next step unchanged.
/// </summary>
public class VersionConverter_0 : BaseVersionConverter
{
    public const string VERSION = "0";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(JObject jObject)
    {

    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_1();
    }
}
