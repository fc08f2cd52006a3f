/*
 * Holds the settings for a controller on a plain USB serial connection: the shared API settings
 * and the port connection settings. The two-argument constructor replaces a null argument with a
 * fresh default, so both are set afterwards, while the parameterless one leaves them null.
 * UIDMatch compares two unique-ID arrays byte by byte.
 */
using Newtonsoft.Json;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class SerialCommunicationType_USBSerial_MetaData : ICommunicationTypeMetaData
{
    [JsonProperty]
    public SharedCalveVanAPIMetaData sharedSerialAPIMetadata { get; set; }

    [JsonProperty]
    public USBPortConnectionMetaData portConnectionMetaData { get; set; }

    public SerialCommunicationType_USBSerial_MetaData(SharedCalveVanAPIMetaData restoredSharedSerialAPIMetadata, USBPortConnectionMetaData restoredPortConnectionMetaData)
    {
        if (restoredSharedSerialAPIMetadata == null)
        {
            sharedSerialAPIMetadata = new SharedCalveVanAPIMetaData();
        }
        else 
        {
            sharedSerialAPIMetadata = restoredSharedSerialAPIMetadata;
        }

        if (restoredPortConnectionMetaData == null)
        {
            portConnectionMetaData = new USBPortConnectionMetaData();
        }
        else
        {
            portConnectionMetaData = restoredPortConnectionMetaData;
        }
    }

    public SerialCommunicationType_USBSerial_MetaData() { }

    /// <summary>
    /// Two null arrays do not match, because any null gives false. The length check runs before the
    /// loop, so indexing uidB never goes past its end. For example, {1,2} against {1,2} is true,
    /// {1,2} against {1,3} fails on the second byte, and {1,2} against {1,2,3} fails on length.
    /// </summary>
    public static bool UIDMatch(byte[] uidA, byte[] uidB)
    {
        if(uidA == null || uidB == null) 
        {
            return false;
        }

        if(uidA.Length != uidB.Length)
        {
            return false;
        }

        for(int i = 0; i < uidA.Length; i++)
        {
            if(uidA[i] != uidB[i])
            {
                return false;
            }
        }

        return true;
    }

}
