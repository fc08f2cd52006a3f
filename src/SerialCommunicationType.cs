/*
 * Four communication types passed to GetNextExecutableCommand and GetCurveCommandIntent when
 * commands are built.
 */
using UnityEngine;

public enum SerialCommunicationType
{
    Serial,
    NetworkedSockets,
    Dynamixel,
    Relay,
}
