/*
 * Version 3 needs no data changes, so ConvertToNext leaves the JSON untouched and the chain
 * continues to VersionConverter_4.
 */
using Newtonsoft.Json.Linq;

public class VersionConverter_3 : BaseVersionConverter
{
    public const string VERSION = "3";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(JObject jObject)
    {

    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_4();
    }
}
