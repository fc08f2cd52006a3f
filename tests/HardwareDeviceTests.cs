using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using CalveVan;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using Microsoft.Win32.SafeHandles;
using Xunit;

public class HardwareDeviceTests : SceneTest
{
    private const byte ServoId = 1;
    private const int ReturnDelayMS = 1;

    private readonly byte[] controlTable = new byte[256];
    private readonly ConcurrentQueue<(int address, uint value)> written = new ConcurrentQueue<(int, uint)>();
    private FileStream master;

    [DllImport("libc", SetLastError = true)]
    private static extern int posix_openpt(int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern int grantpt(int fd);

    [DllImport("libc", SetLastError = true)]
    private static extern int unlockpt(int fd);

    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr ptsname(int fd);

    public override void Dispose()
    {
        // The driver's loop closes the serial port before the scene and the device go.
        if (SerialCommsManager.Instance != null)
        {
            StopDrivers();
        }
        master?.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// A servo on the far end of a pseudo-terminal, whose name is returned as its port: in Protocol
    /// 2.0 at its factory status return level (2, in its control table at 68), after its return
    /// delay it answers a READ with the table's bytes and a WRITE with an empty status, and takes a
    /// SYNC WRITE silently; writes go into the table.
    /// </summary>
    private string RunServoOnBus()
    {
        int fd = posix_openpt(0x2 | 0x100);
        Assert.True(fd >= 0 && grantpt(fd) == 0 && unlockpt(fd) == 0);
        master = new FileStream(new SafeFileHandle((IntPtr)fd, true), FileAccess.ReadWrite, 1);
        controlTable[68] = 2;
        BitConverter.GetBytes(3071).CopyTo(controlTable, 132);
        new Thread(() =>
        {
            List<byte> bus = new List<byte>();
            byte[] chunk = new byte[256];
            try
            {
                for (int count = master.Read(chunk, 0, chunk.Length); count > 0; count = master.Read(chunk, 0, chunk.Length))
                {
                    bus.AddRange(chunk.Take(count));
                    while (bus.Count >= 7 && !(bus[0] == 0xFF && bus[1] == 0xFF && bus[2] == 0xFD && bus[3] == 0))
                    {
                        bus.RemoveAt(0);
                    }
                    while (bus.Count >= 7 && bus.Count >= 7 + (bus[5] | bus[6] << 8))
                    {
                        byte[] packet = bus.Take(7 + (bus[5] | bus[6] << 8)).ToArray();
                        bus.RemoveRange(0, packet.Length);
                        ushort crc = DynamixelBridge.Crc16(packet, packet.Length - 2);
                        if (crc == (packet[^2] | packet[^1] << 8) && (packet[4] == ServoId || packet[4] == 0xFE))
                        {
                            Answer(packet[4], packet[7], packet.Skip(8).Take(packet.Length - 10).ToArray());
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The port was closed.
            }
        }) { IsBackground = true }.Start();
        return Marshal.PtrToStringAnsi(ptsname(fd));
    }

    private void Answer(byte id, byte instruction, byte[] parameters)
    {
        int address = parameters[0] | parameters[1] << 8;
        byte[] data = new byte[0];
        if (instruction == 0x02)
        {
            data = controlTable.Skip(address).Take(parameters[2] | parameters[3] << 8).ToArray();
        }
        else if (instruction == 0x03)
        {
            Write(address, parameters.Skip(2).ToArray());
        }
        else if (instruction == 0x83)
        {
            int length = parameters[2] | parameters[3] << 8;
            for (int i = 4; i + length < parameters.Length + 1; i += length + 1)
            {
                if (parameters[i] == ServoId)
                {
                    Write(address, parameters.Skip(i + 1).Take(length).ToArray());
                }
            }
        }
        bool answered = instruction == 0x02 ? controlTable[68] >= 1 : instruction == 0x03 && controlTable[68] == 2;
        if (id == ServoId && answered)
        {
            Thread.Sleep(ReturnDelayMS);
            byte[] status = DynamixelBridge.BuildPacket2(ServoId, 0x55, new byte[] { 0 }.Concat(data).ToArray());
            master.Write(status, 0, status.Length);
            master.Flush();
        }
    }

    private void Write(int address, byte[] data)
    {
        data.CopyTo(controlTable, address);
        byte[] value = new byte[4];
        data.CopyTo(value, 0);
        written.Enqueue((address, BitConverter.ToUInt32(value, 0)));
    }

    [Fact]
    public void ADynamixelAtItsFactoryStatusReturnLevelRegistersAndGetsItsGoalPositions()
    {
        StartStudio();
        SerialCommsManager comms = SerialCommsManager.Instance;
        SerialController driver = comms.GetDefaultController();
        Dynamixel dynamixel = Spawn(new Dynamixel());
        SerialControllerMetaData metaData = comms.GetMetaDataForController(driver);
        string port = RunServoOnBus();
        ((SerialCommunicationType_Dynamixel_MetaData)metaData.communicationTypeMetaData).desiredPort = port;

        // The driver starts on its port as the manager starts a listed one: a pseudo-terminal is
        // not in the system's list of serial ports.
        SwitchMotorLive();
        SerialCallbacksHandler callbacks = new SerialCallbacksHandler();
        driver.Start(metaData.GenerateLoopConfiguration(new BridgeStartArguments_Dynamixel { portName = port, baudRate = 57600 }), metaData.GenerateCommandConfiguration(driver, false), callbacks);

        // Registration: the torque on, then the present position read as the part's signal.
        Assert.True(RunPacedUntil(() => { callbacks.Update(); return written.Contains((64, 1u)) && dynamixel.GetAnimatableDriver().GetCurrentTarget() is MovementDriverTarget target && Math.Abs(target.targetMovement - 0.75f) < 0.01f; }, 5, 3000));

        // A new home typed in the motor panel's Home handle: the jog to it writes its goal position.
        TypeSignal("Home", 1024);
        Assert.True(RunPacedUntil(() => { callbacks.Update(); return written.Contains((116, 1024u)); }, 5, 3000), string.Join(" | ", written));
        // A new Min: the jog goes to it.
        TypeSignal("Min", 600);
        Assert.True(RunPacedUntil(() => { callbacks.Update(); return written.Contains((116, 600u)); }, 5, 3000), string.Join(" | ", written));
        Assert.Equal(SerialControllerStatus.Connected, metaData.Status);
    }
}
