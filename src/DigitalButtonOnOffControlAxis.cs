/*
 * Turns a digital button reading into an on/off target. GetTarget reads the first provider, counts
 * 0.5 or more as pressed, and passes that state, whether the mode is Toggle, and the inverted flag
 * to the base MakeTarget.
 */
using System.Collections.Generic;

/// <summary>
/// On/off from a digital button, held or toggled.
/// </summary>
public class DigitalButtonOnOffControlAxis : AbstractOnOffControlAxis
{
    /// <summary>
    /// Null when the configuration is of another type; CreateOrRestoreConfiguration always stores
    /// this type.
    /// </summary>
    DigitalButtonOnOffControlAxis_SerializedConfiguration Config { get { return configuration as DigitalButtonOnOffControlAxis_SerializedConfiguration; } }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        // Example: a reading of 1 counts as pressed, 0.4 does not.
        return MakeTarget(driver, inputProviders[0].ReadCurrent(null) >= 0.5f,
            Config.controlType == DigitalButtonOnOffControlAxis_SerializedConfiguration.ControlType.Toggle, Config.inverted);
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.Digital };
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
    {
        // A null or foreign configuration is replaced by defaults: hold mode, not inverted.
        this.configuration = configuration as DigitalButtonOnOffControlAxis_SerializedConfiguration ?? new DigitalButtonOnOffControlAxis_SerializedConfiguration();
    }
}
