/*
 * Turns a signed analog stick value into a movement target. GetTarget reads the first input
 * provider through a processing config whose smoothing setting is copied from the serialized
 * configuration on every call. It clamps the value, inverts it if configured and maps it by
 * control type: a one-sided 0..1 value, a lerp across a configured range, or an incremental step
 * added to the driver's current movement. The other overrides report a single signed analog
 * binding and restore the configuration that GetTarget reads.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Movement from a stick axis (-1..1); see StickMovementControlAxis_SerializedConfiguration.
/// </summary>
public class StickMovementControlAxis : AbstractMovementControlAxis
{
    /// <summary>
    /// This config is reused for every read; only smoothingMaster changes per call, and the clamp
    /// range stays at -1..1.
    /// </summary>
    InputSystemProcessingConfig configPassThrough = new InputSystemProcessingConfig { smoothingClampRange = new Vector2(-1, 1) };

    StickMovementControlAxis_SerializedConfiguration Config { get { return configuration as StickMovementControlAxis_SerializedConfiguration; } }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        var config = Config;
        configPassThrough.smoothingMaster = config.smoothingMaster;
        // Clamped again, so a provider returning more than 1 cannot push the mappings below
        // outside their ranges.
        float input = Mathf.Clamp(inputProviders[0].ReadCurrent(configPassThrough), -1, 1);
        if (config.inverted)
        {
            input = -input;
        }

        float movement;
        switch (config.controlType)
        {
            case StickMovementControlAxis_SerializedConfiguration.ControlType.PositiveAbsolute:
                // Only the positive half moves the target: 0.6 gives 0.6 and -0.4 gives 0.
                movement = Mathf.Clamp01(input);
                break;
            case StickMovementControlAxis_SerializedConfiguration.ControlType.NegativeAbsolute:
                movement = Mathf.Clamp01(-input);
                break;
            case StickMovementControlAxis_SerializedConfiguration.ControlType.RangedAbsolute:
                // Maps -1..1 onto minRange..maxRange, so input 0 gives their midpoint. If minRange
                // exceeds maxRange, the direction is reversed.
                movement = Mathf.Lerp(config.minRange, config.maxRange, (input + 1) / 2f);
                break;
            case StickMovementControlAxis_SerializedConfiguration.ControlType.Incremental:
                // low and high put the range in order so the clamp below works whichever bound is
                // larger. For example, with range 0..1, speed 20, input 1 and a DeltaTime() of
                // 0.05, the step is 1 * 1 * 0.2 * 0.05 = 0.01. The midpoint is passed to
                // GetStartingMovement as its default.
                float low = Mathf.Min(config.minRange, config.maxRange);
                float high = Mathf.Max(config.minRange, config.maxRange);
                movement = GetStartingMovement(driver, (low + high) / 2f)
                    + input * (high - low) * (config.incrementSpeedPercent / 100f) * DeltaTime();
                movement = Mathf.Clamp(movement, low, high);
                break;
            default:
                // Any other control type maps -1..1 linearly onto 0..1.
                movement = (input + 1) / 2f;
                break;
        }
        return MakeTarget(driver, movement);
    }

    public override int GetNumerOfExpectedBindings()
    {
        return 1;
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.SignedAnalog };
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
    {
        this.configuration = configuration as StickMovementControlAxis_SerializedConfiguration ?? new StickMovementControlAxis_SerializedConfiguration();
    }

    public override bool IsIncremental()
    {
        return Config.controlType == StickMovementControlAxis_SerializedConfiguration.ControlType.Incremental;
    }
}
