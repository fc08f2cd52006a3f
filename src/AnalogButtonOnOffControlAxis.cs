/*
 * Each time a target is asked for, reads the first input provider's analog value and turns it into
 * an on/off target. The magnitude is compared against the configured threshold, and the toggle and
 * inverted settings are passed on with the result. Smoothing comes from the configuration and is
 * copied into a reused processing config before each read.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On/off from an analog button pressed past the threshold, held or toggled.
/// </summary>
public class AnalogButtonOnOffControlAxis : AbstractOnOffControlAxis
{
    InputSystemProcessingConfig configPassThrough = new InputSystemProcessingConfig();

    AnalogButtonOnOffControlAxis_SerializedConfiguration Config { get { return configuration as AnalogButtonOnOffControlAxis_SerializedConfiguration; } }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        configPassThrough.smoothingMaster = Config.smoothingMaster;
        // The absolute value counts a press in either direction: -0.7 against a threshold of 0.5
        // is on.
        float value = Mathf.Abs(inputProviders[0].ReadCurrent(configPassThrough));
        return MakeTarget(driver, value >= Config.threshold,
            Config.controlType == AnalogButtonOnOffControlAxis_SerializedConfiguration.ControlType.Toggle, Config.inverted);
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.Analog };
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
    {
        // A null or mismatched configuration is replaced by defaults, so Config casts successfully
        // afterwards.
        this.configuration = configuration as AnalogButtonOnOffControlAxis_SerializedConfiguration ?? new AnalogButtonOnOffControlAxis_SerializedConfiguration();
    }
}
