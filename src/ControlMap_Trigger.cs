/*
 * Maps one live input binding onto a trigger animatable by choosing the axis that turns the input
 * into trigger firings. The web API provider wins first; after it, audio and digital value types
 * get their own trigger axes, and everything else falls to the analog button axis. The stored
 * serialized configuration is passed to the new axis and then replaced by what the axis reports,
 * so both stay in step.
 */
using System.Collections.Generic;
using JalveVio.Bottango;

/// <summary>
/// Live control of a trigger event: a button press or release, a trigger or an audio level crossing a
/// threshold, or a value from the web API.
/// </summary>
public class ControlMap_Trigger : AbstractControlMap
{
    protected override AbstractControlMap MakeNewInstance()
    {
        return new ControlMap_Trigger();
    }

    public override int GetMaxNumberOfBindings()
    {
        return 1;
    }

    protected override void InstantiateLiveControlAxis()
    {
        // Expects at least one provider, since only the first binding is read.
        IControlMapInputProvider provider = inputProviders[0];
        // Checked first, so a web API provider never reaches the value-type branches.
        if (provider is ControlMapInputProvider_RestAPI)
        {
            controlAxis = new ExternalAPIControlAxis();
        }
        else if (provider.GetControlValueType() == LiveInputUtilities.ControlValueType.Audio)
        {
            controlAxis = new AudioTriggerControlAxis();
        }
        else if (provider.GetControlValueType() == LiveInputUtilities.ControlValueType.Digital)
        {
            controlAxis = new DigitalButtonTriggerControlAxis();
        }
        else
        {
            controlAxis = new AnalogButtonTriggerControlAxis();
        }
        controlAxis.Configure(this, inputProviders, controlAxisSerializedConfiguration);
        // The stored copy is overwritten with the axis's own configuration after Configure.
        controlAxisSerializedConfiguration = controlAxis.GetSerializedConfiguration();
    }

    public override List<LiveInputUtilities.ControlValueType> GetExclusiveControlTypesForRebindIfAny(int bindingIndex)
    {
        // Same list for any binding index; the index is not used.
        return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.Digital,
            LiveInputUtilities.ControlValueType.Analog, LiveInputUtilities.ControlValueType.Audio };
    }
}
