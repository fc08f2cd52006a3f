/*
 * Upgrades a version 2 save, held as a Json.NET JObject, one step forward. It strips
 * targetMovement from motor joint links and HomeMovement from servos, steppers and custom motors.
 * It turns the audioTracks dictionary into an audioEffectors list of effector objects and renames
 * hardwareEffector to animatable on the four animation track types. Objects are recognised only by
 * their exact $type string, so any other type name passes through unchanged. GetNextConverter
 * hands the result to VersionConverter_3.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class VersionConverter_2 : BaseVersionConverter
{
    public const string VERSION = "2";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(JObject jObject)
    {
        JArray valuesArray;

        //convert all the motor linkages to remove the "targetMovement"
        foreach (JToken jToken in jObject.Descendants())
        {
            // The null check on $type comes first so objects without type metadata are skipped
            // instead of being compared.
            if (jToken is JObject && (jToken as JObject).Property("$type") != null && (string)(jToken as JObject).Property("$type") == "JalveVio.Bottango.Articulation.MotorJointLink, Assembly-CSharp")
            {
                ConvertJointLink(jToken as JObject);
            }
        }
        foreach (JToken jToken in jObject.Descendants())
        {
            if (jToken is JObject && (jToken as JObject).Property("$type") != null && IsMotor((string)(jToken as JObject).Property("$type")))
            {
                (jToken as JObject).Property("HomeMovement").Remove();
            }
        }

        // change audioTracks to be a list of audioEffects instead, not a dictionary
        Rename(jObject, "audioTracks", "audioEffectors");
        JObject audioEffectorJObject = jObject.GetValue("audioEffectors") as JObject;
        // The dictionary wrapper object is kept and retyped as a list; its $values array is
        // rewritten below.
        audioEffectorJObject["$type"] = "System.Collections.Generic.List`1[[BotAudioEffector, Assembly-CSharp]], mscorlib";
        valuesArray = audioEffectorJObject.GetValue("$values") as JArray;
        // Effectors are gathered into this list before valuesArray is cleared, so the array is not
        // altered while its children are being enumerated.
        List<JToken> children = new List<JToken>();
        //put the botAudioEffectors directly in the audioEffector list and remove the mediaPath object from the key pair
        foreach (JToken jToken in valuesArray.Children())
        {
            // Each old entry is a key pair, with mediaPath as the key and botAudioEffector as the
            // value. The effector takes in the key as its own mediaPath and drops
            // audioHardwareDriver, so one entry becomes one list element.
            JObject botAudioEffectorJObject = jToken as JObject;
            JObject botAudioEffectors = botAudioEffectorJObject.GetValue("botAudioEffector") as JObject;
            JObject mediaPath = botAudioEffectorJObject.GetValue("mediaPath") as JObject;
            botAudioEffectors.Add("mediaPath", mediaPath);
            botAudioEffectors.Remove("audioHardwareDriver");
            children.Add(botAudioEffectors);
        }
        valuesArray.Clear();
        foreach (JToken jToken in children)
        {
            valuesArray.Add(jToken);
        }

        //update the animation tracks to use animatable rather than hardware effector
        foreach (JToken jToken in jObject.Descendants())
        {
            if (jToken is JObject && (jToken as JObject).Property("$type") != null && (string)(jToken as JObject).Property("$type") == "JalveVio.Bottango.Articulation.AudioAnimationTrack, Assembly-CSharp")
            {
                ConvertAnimationTrack(jToken as JObject);
            }
            else if (jToken is JObject && (jToken as JObject).Property("$type") != null && (string)(jToken as JObject).Property("$type") == "JalveVio.Bottango.Articulation.MovementAnimationTrack, Assembly-CSharp")
            {
                ConvertAnimationTrack(jToken as JObject);
            }
            else if (jToken is JObject && (jToken as JObject).Property("$type") != null && (string)(jToken as JObject).Property("$type") == "JalveVio.Bottango.Articulation.OnOffAnimationTrack, Assembly-CSharp")
            {
                ConvertAnimationTrack(jToken as JObject);
            }
            else if (jToken is JObject && (jToken as JObject).Property("$type") != null && (string)(jToken as JObject).Property("$type") == "JalveVio.Bottango.Articulation.TriggerAnimationTrack, Assembly-CSharp")
            {
                ConvertAnimationTrack(jToken as JObject);
            }
        }
    }

    private void ConvertJointLink(JObject link)
    {
        link.Property("targetMovement").Remove();
    }

    private bool IsMotor(string typeString)
    {
        // Servo is matched by its namespaced type name, while Stepper and CustomMotor are matched
        // without a namespace.
        return typeString == "JalveVio.Bottango.Articulation.Servo, Assembly-CSharp" || typeString == "Stepper, Assembly-CSharp" || typeString == "CustomMotor, Assembly-CSharp";
    }

    private void ConvertAnimationTrack(JObject animationTrack)
    {
        // Only the property name changes; the value it holds is left as it was.
        Rename(animationTrack, "hardwareEffector", "animatable");
    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_3();
    }
}
