/*
 * Restructures serial controller metadata and I2C stepper configurations for version 9. For each
 * SerialControllerMetaData, flat connection fields are pulled off and regrouped. signalRange and
 * driverSignalPrecision go into a shared API metadata object, which is nested in a new
 * communicationTypeMetaData object. That object's kind follows communicationType: USB serial with
 * search and baud fields, or networked with a port. Each I2C stepper configuration is retyped in
 * place as a step/dir configuration, and the chain then moves on to VersionConverter_10.
 */
using Newtonsoft.Json.Linq;

public class VersionConverter_9 : BaseVersionConverter
{
    public const string VERSION = "9";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(JObject jObject)
    {
        foreach (JObject serialMetadataJObject in GetAllJObjectsOfType(jObject, "SerialControllerMetaData, Assembly-CSharp"))
        {
            //get old metadata
            string query = GetAndRemoveString(serialMetadataJObject, "SearchQuery");
            string exactPath = GetAndRemoveString(serialMetadataJObject, "SearchExactPath");
            bool? useExactPath = GetAndRemoveBool(serialMetadataJObject, "UseExactPath");
            int? baudRate = GetAndRemoveInt(serialMetadataJObject, "BaudRate");
            int? networkPort = GetAndRemoveInt(serialMetadataJObject, "networkPort");

            //remove unneeded stuff
            serialMetadataJObject.Remove("networkedAnimationStrategy");
            serialMetadataJObject.Remove("networkedSampleRate");

            //set up the shared data
            string signalRange = GetAndRemoveString(serialMetadataJObject, "signalRange");
            string driverSignalPrecision = GetAndRemoveString(serialMetadataJObject, "driverSignalPrecision");
            
            JObject sharedSerialAPIMetadataContainer = new JObject();
            // One id call serves both new objects: the communication container takes nextID and
            // the shared container nextID + 1.
            int nextID = GetNextRefId(jObject);
            sharedSerialAPIMetadataContainer.Add("$id", nextID + 1);
            sharedSerialAPIMetadataContainer.Add("$type", "SharedCalveVanAPIMetaData, Assembly-CSharp");
            // Null values are skipped, so the new objects only carry fields that came back with a
            // value.
            if(signalRange != null) sharedSerialAPIMetadataContainer.Add("signalRange", signalRange);
            if(driverSignalPrecision != null) sharedSerialAPIMetadataContainer.Add("driverSignalPrecision", driverSignalPrecision);

            //serial
            if (serialMetadataJObject.Property("communicationType") == null || (serialMetadataJObject.Property("communicationType") != null && (string)(serialMetadataJObject.Property("communicationType") as JProperty) == "Serial"))
            {
                JObject serialCommunicationDataContainer = new JObject();
                serialCommunicationDataContainer.Add("$id", nextID);
                serialCommunicationDataContainer.Add("$type", "SerialCommunicationType_USBSerial_MetaData, Assembly-CSharp");
                if(query != null) serialCommunicationDataContainer.Add("SearchQuery", query);
                if(exactPath != null) serialCommunicationDataContainer.Add("SearchExactPath", exactPath);
                if (useExactPath != null) serialCommunicationDataContainer.Add("UseExactPath", (bool)useExactPath);
                if(baudRate != null) serialCommunicationDataContainer.Add("BaudRate", (int)baudRate);

                // The shared container is always nested inside whichever communication container
                // is built, never attached to the metadata directly.
                serialCommunicationDataContainer.Add("sharedSerialAPIMetadata", sharedSerialAPIMetadataContainer);

                serialMetadataJObject.Add("communicationTypeMetaData", serialCommunicationDataContainer);
            }
            else if (serialMetadataJObject.Property("communicationType") != null && (string)(serialMetadataJObject.Property("communicationType") as JProperty) == "NetworkedSockets")
            {
                JObject networkCommunicationDataContainer = new JObject();
                networkCommunicationDataContainer.Add("$id", nextID);
                networkCommunicationDataContainer.Add("$type", "SerialCommunicationType_Networked_MetaData, Assembly-CSharp");
                if (networkPort != null) networkCommunicationDataContainer.Add("networkPort", (int)networkPort);
                networkCommunicationDataContainer.Add("sharedSerialAPIMetadata", sharedSerialAPIMetadataContainer);
                serialMetadataJObject.Add("communicationTypeMetaData", networkCommunicationDataContainer);
            }

        }

        //lets explode the stepper
        foreach (JObject i2CStepperConfigurationJObject in GetAllJObjectsOfType(jObject, "SerializedI2CStepperHardwareConfiguration, Assembly-CSharp"))
        {
            //change it into a SerializedStepDirStepperHardwareConfiguration
            //StepPin = stepperMotorDriverAddress
            //DirPin = default
            //clockwisIsLow = false
            i2CStepperConfigurationJObject["$type"] = "SerializedStepDirStepperHardwareConfiguration, Assembly-CSharp";
            int? stepPin = GetAndRemoveInt(i2CStepperConfigurationJObject, "Pin");
            // A missing Pin becomes 0 through GetValueOrDefault, the same value DirPin is given.
            i2CStepperConfigurationJObject.Add("StepPin", stepPin.GetValueOrDefault());
            i2CStepperConfigurationJObject.Add("DirPin", 0);
            i2CStepperConfigurationJObject.Add("ClockwiseIsLow", false);

            // No field carries I2CAddress forward; it is removed outright.
            i2CStepperConfigurationJObject.Remove("I2CAddress");

        }
    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_10();
    }
}
