/*
 * Gives every motor a hornRange in degrees. Servos get a fixed 180 degrees and hornClockwise
 * false. Steppers and custom motors have their range computed from their old hardware limits, and
 * the field it was derived from is removed. The chain then moves on to VersionConverter_6.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class VersionConverter_5 : BaseVersionConverter
{
    public const string VERSION = "5";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(JObject jObject)
    {
        foreach (JToken jToken in jObject.Descendants())
        {
            if (jToken is JObject && (jToken as JObject).Property("$type") != null && (string)(jToken as JObject).Property("$type") == "JalveVio.Bottango.Articulation.Servo, Assembly-CSharp")
            {
                (jToken as JObject).Add("hornRange", 180f);
                (jToken as JObject).Add("hornClockwise", false);
            }

            if (jToken is JObject && (jToken as JObject).Property("$type") != null && (string)(jToken as JObject).Property("$type") == "Stepper, Assembly-CSharp")
            {
                JObject stepsJObject = jToken as JObject;

                int stepsInOneRotation = (int)stepsJObject["stepsInOneRotation"];
                int serializedMaxCounterSteps = (int)stepsJObject["serializedMotorHardwareConfiguration"]["MaxCounterSteps"];
                int serializedMaxClockSteps = (int)stepsJObject["serializedMotorHardwareConfiguration"]["MaxClockSteps"];

                // The counter and clockwise limits add up to the full travel; for example, 100 and
                // 100 steps on a 200-step motor give 360 * (200 / 200) = 360 degrees.
                int totalSteps = serializedMaxCounterSteps + serializedMaxClockSteps;
                // Casting totalSteps to float keeps the ratio fractional, so 50 steps of 200 gives
                // 90 degrees instead of 0; Abs keeps the range positive.
                float hornRange = Mathf.Abs(360f * ((float)totalSteps / stepsInOneRotation));

                stepsJObject.Property("stepsInOneRotation").Remove();
                stepsJObject.Add("hornRange", hornRange);

            }

            if (jToken is JObject && (jToken as JObject).Property("$type") != null && (string)(jToken as JObject).Property("$type") == "CustomMotor, Assembly-CSharp")
            {
                JObject customMotorJObject = jToken as JObject;

                float degreesPerSignal = (float)customMotorJObject["degreesPerSignal"];
                int serializedMin = (int)customMotorJObject["serializedMotorHardwareConfiguration"]["minSignal"];
                int serializedMax = (int)customMotorJObject["serializedMotorHardwareConfiguration"]["maxSignal"];

                int totalSteps = serializedMax - serializedMin;
                // For example, signals 1000 to 2000 at 0.18 degrees per signal give 1000 * 0.18 =
                // 180 degrees; Abs also covers a max below the min.
                float hornRange = Mathf.Abs(totalSteps * degreesPerSignal);

                customMotorJObject.Property("degreesPerSignal").Remove();
                customMotorJObject.Add("hornRange", hornRange);
            }
        }
    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_6();
    }
}
