using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using Xunit;

public class AudioInputTests : SceneTest
{
    private const int RATE = 44100;

    public override void Dispose()
    {
        base.Dispose();
        Microphone.DeviceFiles = null;
    }

    // A 16-bit mono WAV file as the studio's only capture device.
    private void StartStudioWithDevice(string name, List<short> samples)
    {
        string file = Path.Combine(dataFolder, name);
        WriteWav(file, RATE, samples);
        Microphone.DeviceFiles = new[] { file };
        StartStudio();
    }

    // 30 fps LTC from 00:00:03:00: per bit a transition, and one more in the middle of a 1.
    private static List<short> Ltc()
    {
        List<short> ltc = new List<short>();
        short level = 12000;
        for (int frame = 0; frame < 45; frame++)
        {
            int f = frame % 30, s = 3 + frame / 30;
            long word = f % 10 | (f / 10) << 8 | (s % 10) << 16 | (long)(s / 10) << 24;
            for (int bit = 0; bit < 160; bit++)
            {
                bool one = bit < 128 ? (word >> (bit / 2) & 1) == 1 : (0x3FFD >> (79 - bit / 2) & 1) == 1;
                level = (short)(bit % 2 == 0 || one ? -level : level);
                while (ltc.Count < (frame * 160 + bit + 1) * RATE / 4800)
                {
                    ltc.Add(level);
                }
            }
        }
        return ltc;
    }

    [Fact]
    public void LtcOnTheAudioInputStartsPlaybackAtItsTimecode()
    {
        StartStudioWithDevice("ltc.wav", Ltc());

        // The driver tab, the hardware menu's external-time switch, then the animate tab.
        ClickModeTab(ModeTabs.ModeType.Driver);
        EngineLoop.RunFrames(20);
        Spawner<HardwareMenuSpawner>().GetClone().GetComponentInChildren<LTCEnableMenu>().SetExternalTimeEnabled(true);
        ClickModeTab(ModeTabs.ModeType.Animate);

        AnimationPlayer player = AnimationManager.Instance.animationPlayer;
        Assert.True(LTCManager.Instance.externalTimeTrackingEnabled);
        Assert.True(RunPacedUntil(() => player.Playing, 15, 300), "no playback");
        Assert.InRange(player.GetCurrentPlaytime(), 3000, 3300);
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void LeavingAnimateWhileTheLtcStartJogRunsKeepsTheClipFromPlaying()
    {
        StartStudioWithDevice("ltc.wav", Ltc());
        ServoClip();
        EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(0, false));
        // A device on the networked driver that never answers its handshake: seeks jog the motors.
        int port = FreePort();
        NetworkDriver(port);
        SwitchMotorLive();
        CalveVan.SerialController driver = SerialCommsManager.Instance.GetDefaultController();
        Assert.True(RunPacedUntil(() => driver._loop.HasOpenBridge, 5, 1000));
        using TcpClient device = new TcpClient("127.0.0.1", port);
        Assert.True(RunPacedUntil(() => SerialCommsManager.Instance.GetMetaDataForController(driver).Status == SerialControllerStatus.HandshakeTimedOut, 5, 1000));
        Spawner<HardwareMenuSpawner>().GetClone().GetComponentInChildren<LTCEnableMenu>().SetExternalTimeEnabled(true);
        ClickModeTab(ModeTabs.ModeType.Animate);

        // The timecode seeks 2 s ahead of itself and jogs there for 2 s; the driver tab is
        // clicked while it jogs.
        AnimationPlayer player = AnimationManager.Instance.animationPlayer;
        Assert.True(RunPacedUntil(() => player.GetCurrentPlaytime() >= 5000, 15, 300), "no jog");
        Assert.False(player.Playing);
        ClickModeTab(ModeTabs.ModeType.Driver);
        Assert.False(RunPacedUntil(() => player.Playing, 15, 250), "played outside Animate");
        Assert.Null(EngineLoop.LastException);
        StopDrivers();
    }

    [Fact]
    public void AMicrophoneToneDrivesTheServosControlMapWhilePracticing()
    {
        // 190, 440 and 1000 Hz.
        List<short> tone = new List<short>();
        for (int i = 0; i < RATE; i++)
        {
            tone.Add((short)(10000 * (Math.Sin(2 * Math.PI * 190 * i / RATE) + Math.Sin(2 * Math.PI * 440 * i / RATE) + Math.Sin(2 * Math.PI * 1000 * i / RATE))));
        }
        StartStudioWithDevice("tone.wav", tone);
        Servo servo = Spawn(new Servo());

        // New scheme, add control, pick the servo, pick the microphone in the input modal's list, Done.
        Menu_ControlInputSelectionModal inputs = AddControl(servo, out ControlScheme scheme);
        inputs.OnMicrophone();
        inputs.GetComponentInChildren<ControlMapSelectionMicrophoneSubcell>().Select();
        EngineLoop.RunFrames(60);
        Menu<HintPanelSpawner, Hint>().OnButton1();
        EngineLoop.RunFrames(30);
        Assert.True(Assert.Single(scheme.GetControlMaps()).DeviceConnected);
        Assert.Null(EngineLoop.LastException);

        // A tone in each of the map's three bands (1 to 3 of 8) takes the servo from its middle to its end.
        Practice();
        Assert.True(RunPacedUntil(() => Movement(servo) > 0.8f, 15, 300), "the tone moved nothing");
        Menu<HintPanelSpawner, Hint>().OnButton1();
    }
}
