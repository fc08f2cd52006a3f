/*
 * Replaces each control map's bindings, a list of strings, with an inputProviders list of provider
 * objects for version 8, keeping their order, then chains to VersionConverter_9.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class VersionConverter_8 : BaseVersionConverter
{
    public const string VERSION = "8";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(JObject jObject)
    {
        List<JObject> listOfStringObjects = GetAllJObjectsOfType(jObject, "System.Collections.Generic.List`1[[System.String, mscorlib]], mscorlib");
        foreach(JObject bindingsObject in listOfStringObjects)
        {
            // Every string list in the project is found, but only one stored under a property
            // named bindings is treated as a control map's bindings; other string lists are left
            // alone.
            if (bindingsObject.Parent is JProperty && (bindingsObject.Parent as JProperty).Name == "bindings")
            {
                //we've got a bindings container
                JObject controlMapJObject = bindingsObject.Parent.Parent as JObject;

                // The strings are copied out first because they are read from the bindings
                // property, which is removed just below.
                List<string> bindings = new List<string>();
                foreach (JToken jToken in controlMapJObject["bindings"]["$values"].Children())
                {
                    //for fun, we going old school here
                    bindings.Add(jToken.ToString());
                }

                controlMapJObject.Remove("bindings");

                JObject inputProvidersContainer = new JObject();
                inputProvidersContainer.Add("$id", GetNextRefId(jObject));
                inputProvidersContainer.Add("$type", "System.Collections.Generic.List`1[[IControlMapInputProvider, Assembly-CSharp]], mscorlib");                
                JArray inputProviderValues = new JArray();
                inputProvidersContainer.Add("$values", inputProviderValues);

                controlMapJObject.Add("inputProviders", inputProvidersContainer);

                foreach (string binding in bindings)
                {
                    JObject inputProviderJObject = new JObject();
                    inputProviderJObject.Add("$id", GetNextRefId(jObject));
                    // Each binding becomes one provider in the same position. A non-empty string
                    // gives an InputSystem provider carrying that string, and an empty one gives
                    // an Unset provider, so ["a", ""] yields InputSystem then Unset.
                    if(binding != "" && binding != null)
                    {
                        inputProviderJObject.Add("$type", "ControlMapInputProvider_InputSystem, Assembly-CSharp");
                        inputProviderJObject.Add("binding", binding);
                    }
                    else
                    {
                        inputProviderJObject.Add("$type", "ControlMapInputProvider_Unset, Assembly-CSharp");
                    }
                    inputProviderValues.Add(inputProviderJObject);
                }
            }
        }        
    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_9();
    }
}
