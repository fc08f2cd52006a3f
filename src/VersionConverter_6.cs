/*
 * Replaces fixed per-axis fields with lists for version 6. A DimensionalAnimationTrack's
 * internalTrackX, internalTrackY and internalTrackZ become one internalTracks list holding X then
 * Y. A ControlMap_DimensionalMovement's three subMap_dimension fields become a subMaps list of the
 * first two, and its axis configuration's three serializedConfiguration_Dimension fields become a
 * subConfigurations list of the first two. The third entry is removed and carried into no list.
 * Each new list is written in Json.NET's typed-list form with $id, $type and $values, and the
 * chain then moves on to VersionConverter_7.
 */
using Newtonsoft.Json.Linq;

public class VersionConverter_6 : BaseVersionConverter
{
    public const string VERSION = "6";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(JObject jObject)
    {
        //Add internalTracks to all DimentionalAnimationTracks
        foreach (JToken jToken in jObject.Descendants())
        {
            if (jToken is JObject && (jToken as JObject).Property("$type") != null && (string)(jToken as JObject).Property("$type") == "DimensionalAnimationTrack, Assembly-CSharp")
            {
                // A new id is requested for every track found, so each internalTracks container
                // gets whatever GetNextRefId returns at that point in the walk.
                int nextId = GetNextRefId(jObject);

                JObject dimensionalAnimationTrackJObject = jToken as JObject;
                JObject internalTrackX = dimensionalAnimationTrackJObject.GetValue("internalTrackX") as JObject;
                JObject internalTrackY = dimensionalAnimationTrackJObject.GetValue("internalTrackY") as JObject;

                // The X and Y values were captured above, before their properties are removed, so
                // they are still available for the new list.
                dimensionalAnimationTrackJObject.Remove("internalTrackX");
                dimensionalAnimationTrackJObject.Remove("internalTrackY");
                dimensionalAnimationTrackJObject.Remove("internalTrackZ");

                JObject internalTracksContainer = new JObject();
                internalTracksContainer.Add("$id", nextId);
                internalTracksContainer.Add("$type", "System.Collections.Generic.List`1[[JalveVio.Bottango.Articulation.MovementAnimationTrack, Assembly-CSharp]], mscorlib");
                JArray values = new JArray();
                // List order is X then Y, so in this data index 0 holds the X track and index 1
                // the Y track.
                values.Add(internalTrackX);
                values.Add(internalTrackY);
                internalTracksContainer.Add("$values", values);

                // The list takes the place of the three removed properties under the name
                // internalTracks.
                dimensionalAnimationTrackJObject.Add("internalTracks", internalTracksContainer);
            }

            //wrap the sub maps

            //wrap the sub configurations
            if (jToken is JObject && (jToken as JObject).Property("$type") != null && (string)(jToken as JObject).Property("$type") == "ControlMap_DimensionalMovement, Assembly-CSharp")
            {
                JObject controlMap_dimensionalMovement = jToken as JObject;

                //Sub Maps
                JObject subMap_DimensionOne = controlMap_dimensionalMovement.GetValue("subMap_dimensionOne") as JObject;
                JObject subMap_DimensionTwo = controlMap_dimensionalMovement.GetValue("subMap_dimensionTwo") as JObject;
                JObject subMap_DimensionThree = controlMap_dimensionalMovement.GetValue("subMap_dimensionThree") as JObject;

                controlMap_dimensionalMovement.Remove("subMap_dimensionOne");
                controlMap_dimensionalMovement.Remove("subMap_dimensionTwo");
                controlMap_dimensionalMovement.Remove("subMap_dimensionThree");


                // subMaps holds dimension one then dimension two; the removed dimension three is
                // not kept, and this container gets its own GetNextRefId call.
                int nextId = GetNextRefId(jObject);
                JObject subMapsContainer = new JObject();
                subMapsContainer.Add("$id", nextId);
                subMapsContainer.Add("$type", "System.Collections.Generic.List`1[[ControlMap_Movement, Assembly-CSharp]], mscorlib");
                JArray subMapValues = new JArray();
                subMapValues.Add(subMap_DimensionOne);
                subMapValues.Add(subMap_DimensionTwo);
                subMapsContainer.Add("$values", subMapValues);

                controlMap_dimensionalMovement.Add("subMaps", subMapsContainer);

                //Sub Configurations
                JObject controlAxisConfig_dimensionMultimensional = controlMap_dimensionalMovement.GetValue("controlAxisSerializedConfiguration") as JObject;

                JObject subConfig_DimensionOne = controlAxisConfig_dimensionMultimensional.GetValue("serializedConfiguration_DimensionOne") as JObject;
                JObject subConfig_DimensionTwo = controlAxisConfig_dimensionMultimensional.GetValue("serializedConfiguration_DimensionTwo") as JObject;

                controlAxisConfig_dimensionMultimensional.Remove("serializedConfiguration_DimensionOne");
                controlAxisConfig_dimensionMultimensional.Remove("serializedConfiguration_DimensionTwo");
                controlAxisConfig_dimensionMultimensional.Remove("serializedConfiguration_DimensionThree");

                nextId = GetNextRefId(jObject);
                JObject subConfigContainer = new JObject();
                subConfigContainer.Add("$id", nextId);
                subConfigContainer.Add("$type", "System.Collections.Generic.List`1[[ILiveControlAxisSerializedConfiguration, Assembly-CSharp]], mscorlib");
                JArray subConfigValues = new JArray();
                subConfigValues.Add(subConfig_DimensionOne);
                subConfigValues.Add(subConfig_DimensionTwo);
                subConfigContainer.Add("$values", subConfigValues);

                controlAxisConfig_dimensionMultimensional.Add("subConfigurations", subConfigContainer);
            }
        }
    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_7();
    }

}
