/*
 * Version 4 needs no data changes, so ConvertToNext leaves the JSON untouched and the chain
 * continues to VersionConverter_5.
 */
using Newtonsoft.Json.Linq;

public class VersionConverter_4 : BaseVersionConverter
{
    public const string VERSION = "4";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(JObject jObject)
    {

    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_5();
    }
}
