using System.Collections.Generic;
using JalveVio.Bottango;

/// <summary>
/// Live control of one normalized movement (a joint, a motor, a curved event). The axis is picked
/// from the input at binding 0: buttons, triggers, sticks, d-pads, audio, the web API or a
/// closed-loop effector.
/// </summary>
public class ControlMap_Movement : AbstractControlMap
{
    public ControlMap_Movement()
    {
    }

    protected override AbstractControlMap MakeNewInstance()
    {
        return new ControlMap_Movement();
    }

    /// <summary>
    /// Two slots, for the two-button control types.
    /// </summary>
    public override int GetMaxNumberOfBindings()
    {
        return 2;
    }

    protected override void InstantiateLiveControlAxis()
    {
        IControlMapInputProvider provider = inputProviders[0];
        if (provider is ControlMapInputProvider_RestAPI)
        {
            controlAxis = new ExternalAPIControlAxis();
        }
        else if (provider is ControlMapInputProvider_ClosedLoopEffector)
        {
            controlAxis = new ClosedLoopEffectorMovementControlAxis();
        }
        else
        {
            switch (provider.GetControlValueType())
            {
                case LiveInputUtilities.ControlValueType.Audio:
                    controlAxis = new AudioMovementControlAxis();
                    break;
                case LiveInputUtilities.ControlValueType.Digital:
                    controlAxis = new DigitalButtonMovementControlAxis();
                    break;
                case LiveInputUtilities.ControlValueType.SignedDigital:
                    controlAxis = new SignedDigitalMovementControlAxis();
                    break;
                case LiveInputUtilities.ControlValueType.SignedAnalog:
                    controlAxis = new StickMovementControlAxis();
                    break;
                default:
                    controlAxis = new AnalogButtonMovementControlAxis();
                    break;
            }
        }
        controlAxis.Configure(this, inputProviders, controlAxisSerializedConfiguration);
        controlAxisSerializedConfiguration = controlAxis.GetSerializedConfiguration();
    }

    /// <summary>
    /// Binding 0 takes any input; the second button must give the same kind of value as the first.
    /// </summary>
    public override List<LiveInputUtilities.ControlValueType> GetExclusiveControlTypesForRebindIfAny(int bindingIndex)
    {
        if (bindingIndex == 0 || inputProviders.Count == 0 || inputProviders[0] is ControlMapInputProvider_Unset)
        {
            return null;
        }
        return new List<LiveInputUtilities.ControlValueType> { inputProviders[0].GetControlValueType() };
    }

    /// <summary>
    /// An incremental axis carries on from the override target instead of its own last position.
    /// </summary>
    public override IAnimatableDriverTarget GetTargetWithIncrementalOverride(IAnimatableDriverTarget overrideTarget)
    {
        if (DeviceConnected && overrideTarget != null && controlAxis.IsIncremental())
        {
            controlAxis.RetargetToOverrideStartIfAppropriate(overrideTarget);
        }
        return GetTarget();
    }
}
