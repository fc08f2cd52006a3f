/*
 * Holds the settings for a controller that reaches its hardware through a relay bridge: the bridge
 * controller's metadata, the shared API and USB port settings, and a secondary-port switch. The
 * two-argument constructor keeps whichever settings objects it is given and builds fresh defaults
 * for any null argument, so both properties are set afterwards. The parameterless constructor
 * leaves them null until something assigns them, such as JSON deserialization. The JsonIgnore
 * fields hold secondary-port state for the running session only.
 */
using System;
using JalveVio.Bottango.Articulation;
using Random = System.Random;
using CalveVan;
using Newtonsoft.Json;

public class SerialCommunicationType_RelayPeer_MetaData : ICommunicationTypeMetaData
{
    [JsonProperty]
    public SerialControllerMetaData associatedBridgeControllerMetadata;

    [JsonIgnore]
    public SerialControllerStatus lastSecondaryPortStatus;

    [JsonIgnore]
    public string lastSecondarySerialPort;

    [JsonProperty]
    public SharedCalveVanAPIMetaData sharedSerialAPIMetadata { get; set; }

    [JsonProperty]
    public USBPortConnectionMetaData portConnectionMetaData { get; set; }

    [JsonProperty]
    public bool secondaryPortEnabled { get; set; }

    public SerialCommunicationType_RelayPeer_MetaData(SharedCalveVanAPIMetaData sharedSerialAPIMetadata, USBPortConnectionMetaData portConnectionMetaData)
    {
        if (sharedSerialAPIMetadata == null)
        {
            this.sharedSerialAPIMetadata = new SharedCalveVanAPIMetaData();
        }
        else
        {
            this.sharedSerialAPIMetadata = sharedSerialAPIMetadata;
        }

        if (portConnectionMetaData == null)
        {
            this.portConnectionMetaData = new USBPortConnectionMetaData();
        }
        else 
        { 
            this.portConnectionMetaData = portConnectionMetaData; 
        }
    }

    public SerialCommunicationType_RelayPeer_MetaData() { }
}
