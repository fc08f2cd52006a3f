/*
 * Maps one live input binding onto an on/off animatable by choosing the control axis that will
 * read it. InstantiateLiveControlAxis looks at the bound provider and checks in a fixed order: the
 * web API provider first, then audio, then digital, and any other value type falls to the analog
 * axis. The chosen axis is configured with the stored serialized configuration, which is then read
 * back from the axis.
 */
using System.Collections.Generic;
using JalveVio.Bottango;

/// <summary>
/// Live control of an on/off event: a button, a trigger past a threshold, an audio level past a
/// threshold, or a value from the web API.
/// </summary>
public class ControlMap_OnOff : AbstractControlMap
{
    protected override AbstractControlMap MakeNewInstance()
    {
        return new ControlMap_OnOff();
    }

    public override int GetMaxNumberOfBindings()
    {
        return 1;
    }

    protected override void InstantiateLiveControlAxis()
    {
        // Only the first provider is consulted, so at least one binding must exist before this
        // runs.
        IControlMapInputProvider provider = inputProviders[0];
        // The type check runs before the value-type checks, so a web API provider always gets
        // ExternalAPIControlAxis whatever value type it reports.
        if (provider is ControlMapInputProvider_RestAPI)
        {
            controlAxis = new ExternalAPIControlAxis();
        }
        else if (provider.GetControlValueType() == LiveInputUtilities.ControlValueType.Audio)
        {
            controlAxis = new AudioOnOffControlAxis();
        }
        else if (provider.GetControlValueType() == LiveInputUtilities.ControlValueType.Digital)
        {
            controlAxis = new DigitalButtonOnOffControlAxis();
        }
        else
        {
            controlAxis = new AnalogButtonOnOffControlAxis();
        }
        controlAxis.Configure(this, inputProviders, controlAxisSerializedConfiguration);
        // Reading back after Configure keeps the stored configuration the same as the one the axis
        // actually uses.
        controlAxisSerializedConfiguration = controlAxis.GetSerializedConfiguration();
    }

    public override List<LiveInputUtilities.ControlValueType> GetExclusiveControlTypesForRebindIfAny(int bindingIndex)
    {
        // The binding index is ignored; every index accepts the same three types.
        return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.Digital,
            LiveInputUtilities.ControlValueType.Analog, LiveInputUtilities.ControlValueType.Audio };
    }
}
