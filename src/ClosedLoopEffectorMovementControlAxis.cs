/*
 * Turns a closed-loop effector's reported position into a movement target on each call. The first
 * input provider's raw reading passes through this axis's own smoother, which uses the smoothing
 * setting, the effector provider's ramp rate and range, and an output range of 0 to 1.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Follows the position a closed-loop effector reports, smoothed by smoothingMaster.
/// </summary>
public class ClosedLoopEffectorMovementControlAxis : AbstractMovementControlAxis
{
    /// <summary>
    /// One smoother per axis instance, reused across GetTarget calls.
    /// </summary>
    InputSmoother smoother = new InputSmoother();

    ClosedLoopEffectorMovementControlAxis_SerializedConfiguration Config { get { return configuration as ClosedLoopEffectorMovementControlAxis_SerializedConfiguration; } }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        // The provider is read with no processing config.
        float value = smoother.Update(inputProviders[0].ReadCurrent(null), Config.smoothingMaster,
            ControlMapInputProvider_ClosedLoopEffector.rampChangeRate, ControlMapInputProvider_ClosedLoopEffector.rampRangeMin,
            ControlMapInputProvider_ClosedLoopEffector.rampRangeMax, new Vector2(0, 1));
        return MakeTarget(driver, value);
    }

    public override int GetNumerOfExpectedBindings()
    {
        return 1;
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.Analog };
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
    {
        // Null, or a configuration of any other type, is replaced with a fresh default one.
        this.configuration = configuration as ClosedLoopEffectorMovementControlAxis_SerializedConfiguration ?? new ClosedLoopEffectorMovementControlAxis_SerializedConfiguration();
    }
}
