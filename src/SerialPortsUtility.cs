using System.Collections.Generic;
using System.IO.Ports;
using UnityEngine;

public static class SerialPortsUtility
{
    // standard USB ports
    public static List<string> GetAllPossiblePorts()
    {
        List<string> possiblePorts = new List<string>();
        string[] rawPortNames = SerialPort.GetPortNames();

        foreach (string portName in rawPortNames)
        {
            possiblePorts.Add(portName);
        }

        return possiblePorts;
    }

    /// <summary>
    /// Same as <see cref="GetAllPossiblePorts"/>, but with empty port names removed for background reconnect scans.
    /// </summary>
    public static List<string> GetAllPossiblePortsForAutoSearch()
    {
        List<string> ports = GetAllPossiblePorts();
        // Null or empty names are dropped before the background reconnect scan.
        ports.RemoveAll(IsObviousAutoSearchNoisePort);
        return ports;
    }

    public static bool IsObviousAutoSearchNoisePort(string port)
    {
        if (string.IsNullOrEmpty(port))
        {
            return true;
        }
        // The return value of GetFileName is discarded, so only null or empty names count as
        // noise.
        System.IO.Path.GetFileName(port);
        return false;
    }

    // will come back as the com ports, i.e. COM5
    public static List<string> GetAllPossibleBoltPorts()
    {
        List<string> possiblePorts = new List<string>();
        string[] rawPortNames = SerialPort.GetPortNames();

        foreach (string portName in rawPortNames)
        {
            possiblePorts.Add(portName);
        }

        return possiblePorts;
    }
}
