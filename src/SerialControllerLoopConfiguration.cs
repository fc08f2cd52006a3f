/*
 * Per-loop serial settings: port label, communication type, bridge start arguments, and a fixed
 * 1000 ms response timeout.
 */
using CalveVan;
using System.IO.Ports;
using UnityEngine;

public class SerialControllerLoopConfiguration
{
    public int responseTimeoutMS { get { return 1000; } }

    public string portDisplayName;
    public SerialCommunicationType serialCommunicationType;
    public IBridgeStartArguments BridgeStartArguments;

}
