using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class LiveControlTests : SceneTest
{
    // Movements run on the serial clock, which is real time.
    private static bool StickUntil(Gamepad pad, float y, Func<bool> reached)
    {
        InputSystem.QueueDeltaStateEvent(pad.leftStick.y, y);
        return RunPacedUntil(reached, 5, 600);
    }

    [Fact]
    public void AStickBoundThroughTheSchemeModalMovesTheServoWhilePracticing()
    {
        StartStudio();
        Gamepad pad = PlugGamepad();
        // In Animate, the servo's clip at the playhead (frame 30) is 0.9.
        Servo servo = ServoClip();

        // New scheme, add control, pick the servo, auto detect the moved stick, Done.
        Menu_ControlInputSelectionModal inputs = AddControl(servo, out ControlScheme scheme);
        ControlSchemeManager manager = ControlSchemeManager.Instance;
        inputs.GetComponentInChildren<Menu_ControlInputSelectionModal_Devices>().OnAutoDetect();
        InputSystem.QueueDeltaStateEvent(pad.leftStick.y, 1f);
        Assert.Equal("/Gamepad/leftStick/y", ((ControlMapInputProvider_InputSystem)manager.editInstance.rebindingControlMap.GetInputProviderAtBindingIndex(0)).binding);
        // The hint swaps in its next text half a second into its transition.
        EngineLoop.RunFrames(40);
        Menu<HintPanelSpawner, Hint>().OnButton1();
        EngineLoop.RunFrames(30);
        // Done brings the servo back from the stick to the clip's pose.
        Assert.True(RunPacedUntil(() => MovementManager.Instance.inProgressSequence == null, 5, 600));
        Assert.Equal(0.9f, Movement(servo), 3);
        ILiveControlMap map = Assert.Single(scheme.GetControlMaps());
        Assert.Same(servo, map.animatable);
        Assert.True(map.DeviceConnected);

        Practice();
        // The whole stick spans the servo's range: full up is 1, half down is 0.25.
        Assert.True(StickUntil(pad, 1f, () => Movement(servo) > 0.999f), "up " + Movement(servo));
        Assert.True(StickUntil(pad, -0.5f, () => Mathf.Abs(Movement(servo) - 0.25f) < 0.001f), "down " + Movement(servo));
        Menu<HintPanelSpawner, Hint>().OnButton1();
    }
}
