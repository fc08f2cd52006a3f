using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BottangoLegacy.V13toV14
{
    /// <summary>
    /// Moves a project saved as version 13 to version 14: a USB driver's port settings move into
    /// their own portConnectionMetaData, and a dimensional control map's sub-configurations move
    /// into its sub-maps. The version number is raised by VersionedProjectHolderConverter.
    /// </summary>
    public class VersionMigration_v13_to_v14 : CompositeJsonMigration
    {
        public VersionMigration_v13_to_v14() : base(13, 14)
        {
            AddStep(MoveUSBPortSettings);
            AddStep(MoveDimensionalSubConfigurations);
        }

        private static List<JObject> ObjectsOfType(JObject root, string typeName)
        {
            return root.DescendantsAndSelf().OfType<JObject>().Where(o => (string)o["$type"] == typeName).ToList();
        }

        private static JArray Values(JToken list)
        {
            return (list as JObject)?["$values"] as JArray;
        }

        /// <summary>
        /// SearchQuery, SearchExactPath and BaudRate go over as they are; UseExactPath becomes the
        /// port strategy (the exact path is a selected port, otherwise the query is searched for).
        /// </summary>
        private static JObject MoveUSBPortSettings(JObject root, System.Func<int> getNextID)
        {
            foreach (JObject usbMetaData in ObjectsOfType(root, "SerialCommunicationType_USBSerial_MetaData, Assembly-CSharp"))
            {
                JObject portConnection = new JObject();
                portConnection.Add("$id", getNextID().ToString());
                portConnection.Add("$type", "USBPortConnectionMetaData, Assembly-CSharp");
                foreach (string name in new[] { "SearchQuery", "SearchExactPath", "BaudRate" })
                {
                    JToken value = usbMetaData[name];
                    if (value != null)
                    {
                        portConnection.Add(name, value);
                        usbMetaData.Remove(name);
                    }
                }
                JToken useExactPath = usbMetaData["UseExactPath"];
                if (useExactPath != null)
                {
                    portConnection.Add("portStrategy", (bool)useExactPath ? "Select" : "Search");
                    usbMetaData.Remove("UseExactPath");
                }
                // A driver saved without the old fields gets the default port settings.
                if (usbMetaData["portConnectionMetaData"] == null)
                {
                    usbMetaData.Add("portConnectionMetaData", portConnection);
                }
            }
            return root;
        }

        /// <summary>
        /// The map's own configuration held one sub-configuration per sub-map; each goes to the
        /// sub-map of the same dimension that has none.
        /// </summary>
        private static JObject MoveDimensionalSubConfigurations(JObject root, System.Func<int> getNextID)
        {
            foreach (JObject dimensionalMap in ObjectsOfType(root, "ControlMap_DimensionalMovement, Assembly-CSharp"))
            {
                JToken configuration = dimensionalMap["controlAxisSerializedConfiguration"];
                if (configuration == null)
                {
                    continue;
                }
                dimensionalMap.Remove("controlAxisSerializedConfiguration");
                JArray subConfigurations = Values((configuration as JObject)?["subConfigurations"]);
                JArray subMaps = Values(dimensionalMap["subMaps"]);
                if (subConfigurations == null || subMaps == null)
                {
                    continue;
                }
                for (int i = 0; i < subMaps.Count && i < subConfigurations.Count; i++)
                {
                    JObject subMap = subMaps[i] as JObject;
                    JToken subMapConfiguration = subMap?["controlAxisSerializedConfiguration"];
                    if (subMap != null && subMap["$ref"] == null && (subMapConfiguration == null || subMapConfiguration.Type == JTokenType.Null))
                    {
                        subMap["controlAxisSerializedConfiguration"] = subConfigurations[i];
                    }
                }
            }
            return root;
        }
    }
}
