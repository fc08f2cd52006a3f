/*
 * Describes one register read or write for a Dynamixel servo: the servo id, protocol version,
 * control-table address, data width and, for writes, the value. The constructor that takes outData
 * makes a write. The one without it makes a read and leaves outData at zero. Dump renders these
 * fields as text, and the relay members are empty, so the command never acts as a relay peer.
 */
using CalveVan;
using UnityEngine;


public class ExecutableCommand_Dynamixel : IExecutableCommand
{
    // Required variable for IExecutableCommand interface
    private string name;
    public string Name => name;
    public string Dump => GenerateDump();
    // ^Required variable for IExecutableCommand interface

    public byte id { get; }
    public int protocol_version { get; }
    public ushort mem_address { get; }

    /// <summary>
    /// Maps the width enum to a byte count: len1 gives 1, len2 gives 2, and len4 or any other value
    /// gives 4. The enum's own values 0 to 2 are not byte counts.
    /// </summary>
    public static ushort DataLengthToShort(DataLength dataLength)
    {
        if (dataLength == DataLength.len1)
        {
            return 1;
        }
        if (dataLength == DataLength.len2)
        {
            return 2;
        }
        return 4;
    }

    public DataLength dataLength { get; }
    public uint outData { get; }

    private ICommandIntent originatingIntent;
    ICommandIntent IExecutableCommand.OriginatingIntent => originatingIntent;

    // bool to signal if this command is read or write. read = true, write = false
    public bool read;
    // where the servo's control table holds its status return level, which tells the bridge
    // the instructions that get a status packet
    public ushort statusReturnLevelAddress;
    public CommandIntent_PassCommandToPeer PassThroughIntent => null;
    public SerialController PassThroughBridge => null;
    public SerialController PassThroughPeer => null;

    public ExecutableCommand_Dynamixel(string name, ICommandIntent originatingIntent, byte id, int protocol_version, ushort mem_address, DataLength dataLength, uint outData)
    {
        this.name = name;
        this.id = id;
        this.mem_address = mem_address;
        this.protocol_version = protocol_version;
        this.dataLength = dataLength;
        this.outData = outData;
        this.originatingIntent = originatingIntent;
        read = false;
    }

    public ExecutableCommand_Dynamixel(string name, ICommandIntent originatingIntent, byte id, int protocol_version, ushort mem_address, DataLength dataLength)
    {
        this.name = name;
        this.id = id;
        this.mem_address = mem_address;
        this.protocol_version = protocol_version;
        this.dataLength = dataLength;
        this.originatingIntent = originatingIntent;
        read = true;
    }

    string GenerateDump()
    {
        // Example: a write to id 3 with protocol 2, address 116, width len4 and value 1024 dumps
        // as id: 3 protocol: 2 address: 116 lenData: len4 data: 1024 WRITE. A read shows data: 0
        // and READ.
        string dumpString = "id: ";
        dumpString += id;
        dumpString += " protocol: ";
        dumpString += protocol_version;
        dumpString += " address: ";
        dumpString += mem_address;
        dumpString += " lenData: ";
        dumpString += dataLength;
        dumpString += " data: ";
        dumpString += outData;

        if (read)
        {
            dumpString += " READ";
        }
        else
        {
            dumpString += " WRITE";
        }

        return dumpString;
    }

    /// <summary>
    /// Relay conversion is not supported for this type, so these calls do nothing.
    /// </summary>
    public void FlagAsRelayPeer(SerialController childController, SerialController bridgeController)
    {
    }

    public void SetIDAndFinalizePeerCmd(string prefix, int id, CommandIntent_PassCommandToPeer passThroughIntent)
    {
    }

    public void HandlePassThroughComplete()
    {
    }

    public bool IsRelayPeer => false;

    public enum DataLength
    {
        len1 = 0,
        len2 = 1,
        len4 = 2,
    }
}
