using Newtonsoft.Json.Linq;

/// <summary>
/// Save version 11: the file passes on to the next step unchanged.
/// </summary>
public class VersionConverter_11 : BaseVersionConverter
{
    public const string VERSION = "11";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(JObject jObject)
    {

    }

    /// <summary>
    /// The last step of this chain: version 12 files onward are raised by the JSON migrations of
    /// VersionedProjectHolderConverter.
    /// </summary>
    public override IVersonConverter GetNextConverter()
    {
        return null;
    }
}
