/*
 * Drives servos over one serial port, with each call handled fully on the caller's thread.
 * SendCommand frames a packet with BuildPacket1 or BuildPacket2 and writes it. Where a status is
 * expected, it blocks in ReadStatus until the servo answers or the deadline passes, then queues
 * the decoded value, and Read only drains that queue. Writes consult a per-servo status return
 * level that is read lazily on the first write to each id and then kept for the bridge's life.
 * Mixed groups are split by register, so multi-servo writes of one register go out as a single
 * broadcast sync write.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace CalveVan
{
    /// <summary>
    /// Bridge that drives DYNAMIXEL servos directly over a serial port, in packet protocol 1.0 or
    /// 2.0 as each command asks. Each servo's status packets are taken as its status return level
    /// says, read once from its control table. A single read answers with an int, a synchronized
    /// group of reads with an int[] in the order the reads were added.
    /// </summary>
    public class DynamixelBridge : ISerialBridge
    {
        /// <summary>
        /// Used when the start arguments give zero or a negative baud rate.
        /// </summary>
        private const int DefaultBaudRate = 57600;
        // A status crosses the adapter's latency timer and the serial stack's reader: tens of ms.
        private const int StatusTimeoutMS = 100;
        private const int IdleWaitMS = 1;
        /// <summary>
        /// Sync writes are addressed to the broadcast id. Each servo picks its own id and value out
        /// of the parameters.
        /// </summary>
        private const byte BroadcastId = 0xFE;
        private const byte InstRead = 0x02;
        private const byte InstWrite = 0x03;
        private const byte InstSyncWrite = 0x83;

        private readonly SerialPort port;
        private readonly string controllerName;
        private readonly bool verbose;
        /// <summary>
        /// Holds a boxed int for a single read and an int[] for a group. It is filled inside
        /// SendCommand and emptied by Read and ClearIncomingBuffer.
        /// </summary>
        private readonly ConcurrentQueue<object> responses = new ConcurrentQueue<object>();
        /// <summary>
        /// Keyed by servo id only, whatever the protocol. An entry is added on the first write to
        /// that servo and is never refreshed.
        /// </summary>
        private readonly Dictionary<byte, int> statusReturnLevels = new Dictionary<byte, int>();

        public DynamixelBridge(BridgeStartArguments_Dynamixel startArguments, string controllerName)
        {
            if (startArguments == null || string.IsNullOrEmpty(startArguments.portName))
            {
                throw new ArgumentException("No DYNAMIXEL port given for controller " + controllerName);
            }
            this.controllerName = controllerName;
            verbose = startArguments.verbose;
            // A baud rate of zero or less falls back to 57600.
            int baudRate = startArguments.baudRate > 0 ? startArguments.baudRate : DefaultBaudRate;
            port = new SerialPort(startArguments.portName, baudRate, Parity.None, 8, StopBits.One)
            {
                ReadTimeout = StatusTimeoutMS,
                WriteTimeout = 1000,
            };
            // The port is opened in the constructor, so a missing or busy port throws here and no
            // bridge is made.
            port.Open();
            Utils.Log("Opened DYNAMIXEL port " + port.PortName + " at " + baudRate + " baud for " + controllerName, LogLevel.Info);
        }

        public string PortName => port.PortName;

        public bool IsOpen => port.IsOpen;

        /// <summary>
        /// Never blocked, since commands go straight to the port.
        /// </summary>
        public bool Blocked => false;

        public void ClearIncomingBuffer()
        {
            // Queued results are dropped along with unread bytes, so a stale answer cannot be
            // taken as the reply to the next read.
            while (responses.TryDequeue(out _)) { }
            if (port.IsOpen)
            {
                port.DiscardInBuffer();
            }
        }

        public object Read()
        {
            if (responses.TryDequeue(out object response))
            {
                return response;
            }
            // The short sleep keeps a caller that polls in a loop from spinning while nothing is
            // queued.
            Thread.Sleep(IdleWaitMS);
            return null;
        }

        public bool SendStopCommand(IExecutableCommand command)
        {
            return SendCommand(command);
        }

        public bool SendCommand(IExecutableCommand command)
        {
            if (command == null || !port.IsOpen)
            {
                return false;
            }
            if (verbose)
            {
                Utils.Log(command.Dump, LogLevel.Outgoing);
            }
            // A read queues a value only on success, so a failed read leaves nothing for Read to
            // return. The command still counts as sent.
            if (command is ExecutableCommand_Dynamixel single)
            {
                if (single.read)
                {
                    int? value = ReadRegister(single);
                    if (value != null)
                    {
                        responses.Enqueue(value.Value);
                    }
                }
                else
                {
                    WriteRegister(single);
                }
                return true;
            }
            if (command is ExecutableCommand_DynamixelSyncWrapper group)
            {
                SendGroup(group);
                return true;
            }
            Utils.Log("DYNAMIXEL bridge cannot send command " + command.Name, LogLevel.Warning);
            return false;
        }

        /// <summary>
        /// Writes of one register on one protocol go out as one sync write; reads are asked one
        /// servo at a time and answered together once all have replied.
        /// </summary>
        private void SendGroup(ExecutableCommand_DynamixelSyncWrapper group)
        {
            List<ExecutableCommand_Dynamixel> writes = new List<ExecutableCommand_Dynamixel>();
            List<int> readValues = new List<int>();
            // hasReads keeps a write-only group from queuing an empty array. readsComplete
            // discards the whole result if any one servo failed.
            bool hasReads = false;
            bool readsComplete = true;
            foreach (List<IExecutableCommand> commands in GroupsInOrder(group))
            {
                writes.Clear();
                // Reads are sent as they are met, while the group's writes are held until its loop
                // ends. Within one group, therefore, the reads go out before the writes.
                foreach (IExecutableCommand command in commands)
                {
                    ExecutableCommand_Dynamixel dynamixelCommand = command as ExecutableCommand_Dynamixel;
                    if (dynamixelCommand.read)
                    {
                        hasReads = true;
                        int? value = ReadRegister(dynamixelCommand);
                        readsComplete &= value != null;
                        // A failed read still adds 0 so later values keep their positions. Such an
                        // array is never queued, because readsComplete is then false.
                        readValues.Add(value.GetValueOrDefault());
                    }
                    else
                    {
                        writes.Add(dynamixelCommand);
                    }
                }
                // A lone write goes through WriteRegister, so its status is awaited where the
                // servo returns one. Two or more writes become one sync write built from the first
                // command's protocol, address and length.
                if (writes.Count == 1)
                {
                    WriteRegister(writes[0]);
                }
                else if (writes.Count > 1)
                {
                    SyncWrite(writes);
                }
            }
            if (hasReads && readsComplete)
            {
                responses.Enqueue(readValues.ToArray());
            }
        }

        /// <summary>
        /// The wrapper keeps same-register commands together; this restores that grouping in the
        /// order the commands were added.
        /// </summary>
        private static List<List<IExecutableCommand>> GroupsInOrder(ExecutableCommand_DynamixelSyncWrapper group)
        {
            List<List<IExecutableCommand>> groups = new List<List<IExecutableCommand>>();
            // Counts of 0 and 1 are answered from the wrapper directly. Only mixed groups are
            // rebuilt by key.
            if (group.GetUniqueCommandTypesCount() == 0)
            {
                return groups;
            }
            if (group.GetUniqueCommandTypesCount() == 1)
            {
                groups.Add(group.GetSingleTypeWrappedCommands());
                return groups;
            }
            Dictionary<string, List<IExecutableCommand>> byRegister = new Dictionary<string, List<IExecutableCommand>>();
            foreach (List<IExecutableCommand> perServo in group.GetAllWrappedCommandsById().Values)
            {
                foreach (IExecutableCommand command in perServo)
                {
                    ExecutableCommand_Dynamixel d = command as ExecutableCommand_Dynamixel;
                    // Commands share a group only if protocol, address, data length and direction
                    // all match. A read and a write of one register therefore fall into different
                    // groups.
                    string key = d.protocol_version + ":" + d.mem_address + ":" + d.dataLength + ":" + d.read;
                    if (!byRegister.TryGetValue(key, out List<IExecutableCommand> list))
                    {
                        list = new List<IExecutableCommand>();
                        byRegister.Add(key, list);
                        // Each list joins the result when its key is first met. Groups therefore
                        // come out in the order their first command appears while walking the
                        // per-servo lists.
                        groups.Add(list);
                    }
                    list.Add(command);
                }
            }
            return groups;
        }

        private int? ReadRegister(ExecutableCommand_Dynamixel command)
        {
            return ReadRegister(command.protocol_version, command.id, command.mem_address, command.dataLength);
        }

        private int? ReadRegister(int protocol, byte id, ushort address, ExecutableCommand_Dynamixel.DataLength dataLength)
        {
            ushort length = ExecutableCommand_Dynamixel.DataLengthToShort(dataLength);
            // Protocol 1.0 takes a one-byte address and length, while 2.0 takes each as two
            // little-endian bytes. For example, address 132 and length 4 in 2.0 give 84 00 04 00.
            byte[] parameters = protocol == 1
                ? new byte[] { (byte)address, (byte)length }
                : new byte[] { (byte)(address & 0xFF), (byte)(address >> 8), (byte)(length & 0xFF), (byte)(length >> 8) };
            WritePacket(protocol, id, InstRead, parameters);
            // A read always waits for a status with data. It does not consult the cached status
            // return level.
            byte[] data = ReadStatus(protocol, id, length);
            if (data == null)
            {
                Utils.Log("No status from DYNAMIXEL " + id + " reading address " + address, LogLevel.Warning);
                return null;
            }
            int value = 0;
            // Data arrives least significant byte first: bytes 10 02 give 0x0210 = 528. A 4-byte
            // value with its top bit set comes out as a negative int.
            for (int i = length - 1; i >= 0; i--)
            {
                value = (value << 8) | data[i];
            }
            return value;
        }

        private void WriteRegister(ExecutableCommand_Dynamixel command)
        {
            // The level is fetched before the write is sent, because the first lookup is itself a
            // read exchanged with the servo.
            int level = StatusReturnLevel(command);
            List<byte> parameters = new List<byte>();
            AddAddress(parameters, command.protocol_version, command.mem_address);
            AddValue(parameters, command.dataLength, command.outData);
            WritePacket(command.protocol_version, command.id, InstWrite, parameters.ToArray());
            // Only level 2 makes this wait for the write's status. Levels 0 and 1, and a level
            // that could not be read, send without waiting.
            if (level == 2 && ReadStatus(command.protocol_version, command.id, 0) == null)
            {
                Utils.Log("No status from DYNAMIXEL " + command.id + " writing address " + command.mem_address, LogLevel.Warning);
            }
        }

        /// <summary>
        /// The servo's status return level, read from its control table the first time the servo
        /// is addressed; a servo that does not answer that read is taken as answering nothing.
        /// </summary>
        private int StatusReturnLevel(ExecutableCommand_Dynamixel command)
        {
            if (!statusReturnLevels.TryGetValue(command.id, out int level))
            {
                // A servo that does not answer is stored as 0 for good, so its writes are never
                // waited on for the rest of the bridge's life.
                level = ReadRegister(command.protocol_version, command.id, command.statusReturnLevelAddress, ExecutableCommand_Dynamixel.DataLength.len1) ?? 0;
                statusReturnLevels.Add(command.id, level);
            }
            return level;
        }

        private void SyncWrite(List<ExecutableCommand_Dynamixel> writes)
        {
            ExecutableCommand_Dynamixel first = writes[0];
            ushort length = ExecutableCommand_Dynamixel.DataLengthToShort(first.dataLength);
            List<byte> parameters = new List<byte>();
            // Parameter layout is address, data length, then id and value for each servo. Protocol
            // 1.0 uses one byte each for address and length, while 2.0 uses two.
            AddAddress(parameters, first.protocol_version, first.mem_address);
            parameters.Add((byte)(length & 0xFF));
            if (first.protocol_version != 1)
            {
                parameters.Add((byte)(length >> 8));
            }
            foreach (ExecutableCommand_Dynamixel write in writes)
            {
                parameters.Add(write.id);
                AddValue(parameters, write.dataLength, write.outData);
            }
            WritePacket(first.protocol_version, BroadcastId, InstSyncWrite, parameters.ToArray());
        }

        private static void AddAddress(List<byte> parameters, int protocol, ushort address)
        {
            parameters.Add((byte)(address & 0xFF));
            if (protocol != 1)
            {
                parameters.Add((byte)(address >> 8));
            }
        }

        private static void AddValue(List<byte> parameters, ExecutableCommand_Dynamixel.DataLength dataLength, uint value)
        {
            ushort length = ExecutableCommand_Dynamixel.DataLengthToShort(dataLength);
            for (int i = 0; i < length; i++)
            {
                // Least significant byte first, so 0x0200 in two bytes gives 00 02.
                parameters.Add((byte)((value >> (8 * i)) & 0xFF));
            }
        }

        private void WritePacket(int protocol, byte id, byte instruction, byte[] parameters)
        {
            byte[] packet = protocol == 1 ? BuildPacket1(id, instruction, parameters) : BuildPacket2(id, instruction, parameters);
            // The write can block for up to the 1000 ms WriteTimeout.
            port.Write(packet, 0, packet.Length);
        }

        /// <summary>
        /// Protocol 1.0: FF FF id length instruction parameters checksum, with length counting
        /// instruction, parameters and checksum, and the checksum the inverted low byte of the sum.
        /// </summary>
        public static byte[] BuildPacket1(byte id, byte instruction, byte[] parameters)
        {
            // The length byte is the parameter count plus 2, for the instruction and the checksum.
            // A read with 2 parameters gives 4.
            List<byte> packet = new List<byte> { 0xFF, 0xFF, id, (byte)(parameters.Length + 2), instruction };
            packet.AddRange(parameters);
            int sum = 0;
            // The sum starts after the two FF bytes. For example, id 1, length 4, instruction 2
            // and parameters 2B 01 sum to 0x33, giving checksum 0xCC.
            for (int i = 2; i < packet.Count; i++)
            {
                sum += packet[i];
            }
            packet.Add((byte)(~sum & 0xFF));
            return packet.ToArray();
        }

        /// <summary>
        /// Protocol 2.0: FF FF FD 00 id length(2) instruction parameters crc(2). Parameters are
        /// byte-stuffed (FF FF FD gets an extra FD) and the CRC covers everything before it.
        /// </summary>
        public static byte[] BuildPacket2(byte id, byte instruction, byte[] parameters)
        {
            List<byte> stuffed = new List<byte>();
            foreach (byte b in parameters)
            {
                stuffed.Add(b);
                int n = stuffed.Count;
                // The pattern is checked after every byte. For example, parameters FF FF FD 01
                // become FF FF FD FD 01.
                if (n >= 3 && stuffed[n - 3] == 0xFF && stuffed[n - 2] == 0xFF && stuffed[n - 1] == 0xFD)
                {
                    stuffed.Add(0xFD);
                }
            }
            // Length counts the stuffed parameters plus the instruction and the two CRC bytes, so
            // two unstuffed parameters give 5.
            int length = stuffed.Count + 3;
            List<byte> packet = new List<byte> { 0xFF, 0xFF, 0xFD, 0x00, id, (byte)(length & 0xFF), (byte)(length >> 8), instruction };
            packet.AddRange(stuffed);
            // The CRC covers header, id, length, instruction and stuffed parameters, and is
            // appended low byte first.
            ushort crc = Crc16(packet, packet.Count);
            packet.Add((byte)(crc & 0xFF));
            packet.Add((byte)(crc >> 8));
            return packet.ToArray();
        }

        /// <summary>
        /// CRC-16 with polynomial 0x8005, starting at 0, most significant bit first.
        /// </summary>
        public static ushort Crc16(IList<byte> data, int count)
        {
            ushort crc = 0;
            for (int i = 0; i < count; i++)
            {
                // Each byte enters the high half of the CRC and eight shifts fold it in. Whenever
                // bit 15 shifts out, the result is XORed with 0x8005.
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x8005) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Reads status packets until the one from the servo with the data length asked for, and
        /// returns its data bytes, or null on timeout, a bad checksum or an error reported by the
        /// servo. Protocol 1.0: FF FF id length error data checksum, length counting error, data
        /// and checksum; 2.0: FF FF FD 00 id length(2) 55 error data crc(2), length counting all
        /// after it.
        /// </summary>
        private byte[] ReadStatus(int protocol, byte id, int dataLength)
        {
            byte[] header = protocol == 1 ? new byte[] { 0xFF, 0xFF } : new byte[] { 0xFF, 0xFF, 0xFD, 0x00 };
            // This is the index just past the length field: 4 for 1.0 (FF FF id len) and 7 for 2.0
            // (FF FF FD 00 id lenL lenH).
            int lengthEnd = header.Length + (protocol == 1 ? 2 : 3);
            // In 1.0 the expected length field is the data length plus error byte and checksum
            // (2). In 2.0 it adds the 0x55, the error byte and two CRC bytes (4), so a 4-byte read
            // in 2.0 expects 8.
            int statusLength = dataLength + (protocol == 1 ? 2 : 4);
            List<byte> received = new List<byte>();
            // There is one deadline for the whole wait. Each ReadByte can also time out on its
            // own, and that TimeoutException ends the wait with null.
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(StatusTimeoutMS);
            try
            {
                while (DateTime.UtcNow <= deadline)
                {
                    received.Add((byte)port.ReadByte());
                    // Bytes before the header, such as the echo of a half-duplex line, are dropped.
                    while (received.Count > 0 && !StartsWithHeader(received, header))
                    {
                        // A buffer shorter than the header passes if its bytes match so far. A
                        // header arriving byte by byte is therefore kept, while a wrong byte drops
                        // the front and the rest is checked again.
                        received.RemoveAt(0);
                    }
                    // The value is -1 until the length field has arrived. In 2.0 the length is
                    // little-endian over bytes 5 and 6.
                    int length = received.Count < lengthEnd ? -1 : protocol == 1 ? received[3] : received[5] | (received[6] << 8);
                    // Reading continues until header, length field and the counted bytes have all
                    // arrived.
                    if (length < 0 || received.Count < lengthEnd + length)
                    {
                        continue;
                    }
                    byte[] packet = received.ToArray();
                    // Bytes are added and checked one at a time, so at this point the buffer holds
                    // exactly one packet.
                    received.Clear();
                    // Another servo's packet, or the status of an earlier instruction, is passed over.
                    if (packet[header.Length] == id && length == statusLength && (protocol == 1 || packet[7] == 0x55))
                    {
                        // A matching packet with a bad checksum or a servo error returns null at
                        // once, without waiting for another packet.
                        return StatusData(protocol, packet, dataLength);
                    }
                }
            }
            catch (TimeoutException)
            {
            }
            return null;
        }

        private static byte[] StatusData(int protocol, byte[] packet, int dataLength)
        {
            int total = packet.Length;
            byte[] data = new byte[dataLength];
            if (protocol == 1)
            {
                int sum = 0;
                // The sum runs from the id through the last data byte, leaving out the FF FF
                // header and the checksum itself.
                for (int i = 2; i < total - 1; i++)
                {
                    sum += packet[i];
                }
                // packet[4] is the error byte, and any nonzero value rejects the status.
                if ((byte)(~sum & 0xFF) != packet[total - 1] || packet[4] != 0)
                {
                    return null;
                }
                // Data starts after FF FF, id, length and error.
                Array.Copy(packet, 5, data, 0, dataLength);
            }
            else
            {
                // The CRC covers everything before its own two bytes. packet[8] is the error byte
                // that follows the 0x55.
                ushort crc = Crc16(packet, total - 2);
                if (packet[8] != 0 || (crc & 0xFF) != packet[total - 2] || (crc >> 8) != packet[total - 1])
                {
                    return null;
                }
                // Data starts after the four header bytes, id, two length bytes, 0x55 and error.
                Array.Copy(packet, 9, data, 0, dataLength);
            }
            return data;
        }

        private static bool StartsWithHeader(List<byte> received, byte[] header)
        {
            // Only the bytes received so far are compared, so an incomplete header passes.
            for (int i = 0; i < received.Count && i < header.Length; i++)
            {
                if (received[i] != header[i])
                {
                    return false;
                }
            }
            return true;
        }

        public void ClosePort()
        {
            if (port.IsOpen)
            {
                port.Close();
                Utils.Log("Closed DYNAMIXEL port " + port.PortName + " for " + controllerName, LogLevel.Info);
            }
            // The port is disposed whether or not it was open. The bridge has no way to reopen it
            // afterward.
            port.Dispose();
        }
    }
}
