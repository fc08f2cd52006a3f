/*
 * Turns a three-state digital input into a movement target each frame. GetTarget reads the first
 * input provider and rounds it to -1, 0 or 1. It then moves from the driver's starting movement
 * toward max, toward min or, outside incremental mode, toward neutral. The step is scaled by the
 * range, the speed percent and the frame time, and MakeTarget builds the result. GetTarget and
 * IsIncremental both read the configuration that CreateOrRestoreConfiguration sets.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Movement from a d-pad axis (-1, 0, 1); see SignedDigitalMovementControlAxis_SerializedConfiguration.
/// </summary>
public class SignedDigitalMovementControlAxis : AbstractMovementControlAxis
{
    SignedDigitalMovementControlAxis_SerializedConfiguration Config { get { return configuration as SignedDigitalMovementControlAxis_SerializedConfiguration; } }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        var config = Config;
        float input = inputProviders[0].ReadCurrent(null);
        // Input counts as pressed only beyond ±0.5; for example 0.3 gives 0 and -0.8 gives -1.
        int direction = input > 0.5f ? 1 : (input < -0.5f ? -1 : 0);
        // Distance allowed this frame: with min 0, max 1, speed 50 and a DeltaTime() of 0.02, the
        // step is |1 - 0| * 0.5 * 0.02 = 0.01.
        float step = Mathf.Abs(config.max - config.min) * (config.speed / 100f) * DeltaTime();
        float current = GetStartingMovement(driver, config.neutral);

        float movement;
        if (config.controlType == SignedDigitalMovementControlAxis_SerializedConfiguration.ControlType.Incremental)
        {
            float towards = direction > 0 ? config.max : config.min;
            // In incremental mode a released input holds the current value, and a held one creeps
            // toward max or min; MoveTowards never overshoots that bound.
            movement = direction == 0 ? current : Mathf.MoveTowards(current, towards, step);
        }
        else
        {
            // Otherwise a released input moves back toward neutral at the same rate, so the axis
            // returns to rest on its own.
            float towards = direction > 0 ? config.max : (direction < 0 ? config.min : config.neutral);
            movement = Mathf.MoveTowards(current, towards, step);
        }
        return MakeTarget(driver, movement);
    }

    public override int GetNumerOfExpectedBindings()
    {
        return 1;
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.SignedDigital };
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
    {
        // A null configuration or one of another type is replaced by a fresh default, so Config is
        // not null after this call.
        this.configuration = configuration as SignedDigitalMovementControlAxis_SerializedConfiguration ?? new SignedDigitalMovementControlAxis_SerializedConfiguration();
    }

    public override bool IsIncremental()
    {
        return Config.controlType == SignedDigitalMovementControlAxis_SerializedConfiguration.ControlType.Incremental;
    }
}
