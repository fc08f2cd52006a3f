using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CalveVan;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using Xunit;

public class NetworkedPlaybackTests : SceneTest
{
    private readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();
    private TcpClient device;

    public override void Dispose()
    {
        // The driver's loop thread ends before the scene and the device go.
        if (SerialCommsManager.Instance != null)
        {
            StopDrivers();
        }
        device?.Close();
        base.Dispose();
    }

    /// <summary>
    /// The device end: checks each line's checksum, answers a handshake request by echoing its
    /// code with the driver version, and acknowledges everything else with OK.
    /// </summary>
    private void RunDevice(int port, string version)
    {
        device = new TcpClient("127.0.0.1", port);
        NetworkStream stream = device.GetStream();
        new Thread(() =>
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            try
            {
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    int hash = line.LastIndexOf(",h");
                    string command = line.Substring(0, hash);
                    string reply = "OK\n";
                    if (CalveVanWireFormat.Checksum(command).ToString() != line.Substring(hash + 2))
                    {
                        reply = "HASH_FAIL\n";
                    }
                    else if (command.StartsWith("hRQ,"))
                    {
                        reply = "btngoHSK," + version + "," + command.Split(',')[1] + "\nOK\n";
                    }
                    received.Enqueue(command);
                    byte[] data = Encoding.ASCII.GetBytes(reply);
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The connection was closed, or the test closed the device's end.
            }
        }) { IsBackground = true }.Start();
    }

    // The driver's loop runs on its own thread; its callbacks reach the scene on the next frames.
    private static bool RunUntil(Func<bool> condition)
    {
        return RunPacedUntil(condition, 5, 1000);
    }

    /// <summary>
    /// A new project with a servo whose driver the user switched to the network, on a free port,
    /// with the servo's live switch on; returns once the driver listens.
    /// </summary>
    private Servo StartWithNetworkedServo(out SerialController driver, out int port)
    {
        StartStudio();
        Servo servo = Spawn(new Servo());

        SerialController networked = driver = SerialCommsManager.Instance.GetDefaultController();
        port = FreePort();
        NetworkDriver(port);
        SwitchMotorLive();
        Assert.True(RunUntil(() => networked._loop.HasOpenBridge));
        return servo;
    }

    [Fact]
    public void ANetworkedDriverHandshakesRegistersItsServoAndSendsItsMoves()
    {
        Servo servo = StartWithNetworkedServo(out SerialController driver, out int port);

        RunDevice(port, SerialCommsManager.DRIVER_VERSION);
        string register = string.Join(",", "rSVPin", servo.Pins[0], servo.MinimumPWM, servo.MaximumPWM, servo.MaxSpeed, servo.HomePWM);
        SerialControllerMetaData metaData = SerialCommsManager.Instance.GetMetaDataForController(driver);
        Assert.True(RunUntil(() => received.Contains(register) && metaData.Status == SerialControllerStatus.Connected), metaData.Status + ": " + string.Join(" | ", received));
        Assert.StartsWith("hRQ,", received.First());
        Assert.Contains("1 Live Driver.", Menu<ModeTabsSpawner, ModeTabs>().GetComponentInChildren<ModeTabDriver>().GetComponentInChildren<TooltipSerializedData>().descriptionText);

        // A new home signal typed in the motor panel's Home handle, then a jog to home, which
        // goes out as a curve to the servo's identifier in the driver's integer range.
        int typed = servo.HomePWM + 100;
        TypeSignal("Home", typed);
        float home = (typed - servo.MinimumPWM) / (float)(servo.MaximumPWM - servo.MinimumPWM);
        int multiplier = metaData.communicationTypeMetaData.sharedSerialAPIMetadata.compressedIntMax;
        string signal = Mathf.RoundToInt(home * multiplier).ToString();
        Assert.True(RunUntil(() => received.Any(c => c.StartsWith("sC," + servo.Pins[0] + ",") && c.Split(',')[7] == signal)), string.Join(" | ", received));
    }

    [Fact]
    public void ADeviceWithAnotherDriverVersionIsRefusedAndGetsNoRegistration()
    {
        StartWithNetworkedServo(out SerialController driver, out int port);

        RunDevice(port, "0.0.1");
        Assert.True(RunUntil(() => SerialCommsManager.Instance.GetMetaDataForController(driver).Status == SerialControllerStatus.BadVersion));
        Thread.Sleep(100);
        EngineLoop.RunFrames(5);
        Assert.DoesNotContain(received, c => c.StartsWith("rSVPin"));
    }

    [Fact]
    public void TheDevicesPlayAndStopRequestsPlayTheClipThenTurnMasterLiveOffAndSendStop()
    {
        StartWithNetworkedServo(out SerialController driver, out int port);
        RunDevice(port, SerialCommsManager.DRIVER_VERSION);
        Assert.True(RunUntil(() => received.Any(c => c.StartsWith("rSVPin"))));
        ClickModeTab(ModeTabs.ModeType.Animate);
        AnimationPlayer player = AnimationManager.Instance.animationPlayer;

        // Clip 0 from the playhead (a negative time keeps it): the player jogs to it, then plays.
        byte[] request = Encoding.ASCII.GetBytes("reqPlay,0,-1\n");
        device.GetStream().Write(request, 0, request.Length);
        Assert.True(RunUntil(() => player.PrePlayJogging || player.Playing));
        request = Encoding.ASCII.GetBytes("reqStop\n");
        device.GetStream().Write(request, 0, request.Length);
        Assert.True(RunUntil(() => !SerialCommsManager.Instance.live && received.Contains("STOP")), string.Join(" | ", received));
        Assert.False(player.PrePlayJogging || player.Playing);
    }

    /// <summary>
    /// The networked servo's driver with its device connected and handshaken.
    /// </summary>
    private SerialControllerMetaData StartConnected(out SerialController driver, out int port)
    {
        StartWithNetworkedServo(out driver, out port);
        SerialControllerMetaData metaData = SerialCommsManager.Instance.GetMetaDataForController(driver);
        RunDevice(port, SerialCommsManager.DRIVER_VERSION);
        Assert.True(RunUntil(() => metaData.Status == SerialControllerStatus.Connected));
        return metaData;
    }

    [Fact]
    public void ADeviceThatRebootsIsHandshakenAgainOnTheConnectionItMadeAfterTheReboot()
    {
        SerialControllerMetaData metaData = StartConnected(out _, out int port);

        // The restarted device connects while its old connection still stands, and says BOOT.
        using TcpClient beforeReboot = device;
        received.Clear();
        RunDevice(port, SerialCommsManager.DRIVER_VERSION);
        byte[] boot = Encoding.ASCII.GetBytes("BOOT\n");
        device.GetStream().Write(boot, 0, boot.Length);
        Assert.True(RunUntil(() => received.Any(c => c.StartsWith("hRQ,")) && metaData.Status == SerialControllerStatus.Connected), metaData.Status + ": " + string.Join(" | ", received));
    }

    [Fact]
    public void ADeviceThatHangsUpIsWaitedForAndConnectedAgainWhenItReconnects()
    {
        SerialControllerMetaData metaData = StartConnected(out SerialController driver, out int port);

        // The device's end reads the hang-up and stops before its connection goes.
        using TcpClient hungUp = device;
        hungUp.Client.Shutdown(SocketShutdown.Both);
        Assert.True(RunUntil(() => metaData.Status == SerialControllerStatus.WaitingForNetworkConnection && driver._loop.HasOpenBridge), metaData.Status.ToString());
        RunDevice(port, SerialCommsManager.DRIVER_VERSION);
        Assert.True(RunUntil(() => metaData.Status == SerialControllerStatus.Connected));
    }
}
