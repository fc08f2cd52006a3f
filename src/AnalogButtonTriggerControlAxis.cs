/*
 * Reads the first input provider's analog magnitude with the configured smoothing and compares it
 * with the threshold. It then asks MakeTarget for a trigger target with two flags chosen by the
 * control type. A reused processing config carries the smoothing into each read.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fires as an analog button is pressed past the threshold, released below it, or both.
/// </summary>
public class AnalogButtonTriggerControlAxis : AbstractTriggerControlAxis
{
    InputSystemProcessingConfig configPassThrough = new InputSystemProcessingConfig();

    AnalogButtonTriggerControlAxis_SerializedConfiguration Config { get { return configuration as AnalogButtonTriggerControlAxis_SerializedConfiguration; } }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        configPassThrough.smoothingMaster = Config.smoothingMaster;
        float value = Mathf.Abs(inputProviders[0].ReadCurrent(configPassThrough));
        var type = Config.controlType;
        // The flags follow from the type: FireOnPress gives true, false; FireOnRelease gives
        // false, true; FireOnBoth gives true, true.
        return MakeTarget(driver, value >= Config.threshold,
            type != AnalogButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnRelease,
            type != AnalogButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnPress);
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.Analog };
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
    {
        // A missing or mismatched configuration falls back to defaults.
        this.configuration = configuration as AnalogButtonTriggerControlAxis_SerializedConfiguration ?? new AnalogButtonTriggerControlAxis_SerializedConfiguration();
    }
}
