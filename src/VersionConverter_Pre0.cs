/*
 * Converts the oldest save format and logs a warning when it runs. The root gets the ProjectHolder
 * $type, versionNumber is dropped, and each serial controller metadata loses
 * ReconnectOnExactPathError, before VersionConverter_0 continues the chain.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class VersionConverter_Pre0 : BaseVersionConverter
{
    public const string VERSION = "pre0";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(JObject jObject)
    {
        Debug.LogWarning("pre0 hit");
        //change the name
        jObject["$type"] = "ProjectHolder, Assembly-CSharp";

        jObject.Property("versionNumber").Remove();
        foreach (JToken jToken in jObject["serialControllerMetaDatas"]["$values"])
        {
            ((JObject)jToken).Property("ReconnectOnExactPathError").Remove();
        }
    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_0();
    }
}
