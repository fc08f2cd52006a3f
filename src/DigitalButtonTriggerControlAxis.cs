/*
 * Turns a digital button reading into a trigger target. GetTarget counts a reading of 0.5 or more
 * as pressed and passes two edge flags to the base MakeTarget: fire on press unless the mode is
 * FireOnRelease, and fire on release unless the mode is FireOnPress.
 */
using System.Collections.Generic;

/// <summary>
/// Fires as a digital button is pressed, released, or both.
/// </summary>
public class DigitalButtonTriggerControlAxis : AbstractTriggerControlAxis
{
    DigitalButtonTriggerControlAxis_SerializedConfiguration Config { get { return configuration as DigitalButtonTriggerControlAxis_SerializedConfiguration; } }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        var type = Config.controlType;
        // Traced: FireOnPress gives true, false; FireOnRelease gives false, true; FireOnBoth gives
        // true, true.
        return MakeTarget(driver, inputProviders[0].ReadCurrent(null) >= 0.5f,
            type != DigitalButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnRelease,
            type != DigitalButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnPress);
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.Digital };
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
    {
        // Falls back to FireOnPress when the given configuration is null or of another type.
        this.configuration = configuration as DigitalButtonTriggerControlAxis_SerializedConfiguration ?? new DigitalButtonTriggerControlAxis_SerializedConfiguration();
    }
}
