using CalveVan;
using System.Runtime.InteropServices.ComTypes;
using UnityEngine;



/// <summary>
/// Start specific parameters for relay bridge.
/// </summary>
public class BridgeStartArguments_Relay : IBridgeStartArguments
{
    /// <summary>
    /// The requested version of the Bridge to use. Not in use.
    /// </summary>
    public string VersionNumber { get; set; }
    /// <summary>
    /// The requested API of the Bridge to usel. not in use.
    /// </summary>
    public int APIVersion { get; set; }

    /// <summary>
    /// A method to retrieve the name of the optional secondary serial port to configure.
    /// </summary>
    public System.Func<string> GetSecondarySerialPortName { get; set; }
    /// <summary>
    /// A method to retrieve the baud rate of the optional secondary serial port to configure.
    /// </summary>
    public System.Func<int> GetSecondarySerialBaudRate { get; set; }

    /// <summary>
    /// The main, parent, serial controller that other communications are piggy backing on.
    /// </summary>
    public SerialController bridgeController;

    /// <summary>
    /// The alt serial controller that needs it's commands sent through the bridgeController via serialAPi_v2 relay protocol.
    /// </summary>
    public SerialController peerController;

    //These two properties can be set after instantiation and before starting the BridgeManager
    //When set, the BridgeManager will use them to establish another serial port
    //to Relay peer communications through an intermediary device.  (e.g. from NeoPixels connected to an Arduino)
    /// <summary>
    /// The UART port name the BridgeManager will open for use with the alternate serial communications
    /// </summary>
    public string secondarySerialPort;
    /// <summary>
    /// The baud rate for the UART port specified as secondarySerialPort
    /// </summary>
    public int secondarySerialBuadRate;

}
