/*
 * Turns values pushed through the web API into a target whose kind follows the home target of the
 * mapped animatable. Before each read it fills a reused processing config that tells the provider
 * whether to smooth and whether to clear the value once read. A trigger fires on each read of 0.5
 * or more. For on/off, the input callback runs only when the state differs from the cached
 * pre-input target. Anything else becomes a movement clamped to 0..1.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Values pushed through the web API. What the value drives follows the animatable: a movement
/// (0..1, optionally smoothed), on/off (on from 0.5) or a trigger (each pushed value of 0.5 or more
/// fires once).
/// </summary>
public class ExternalAPIControlAxis : AbstractMovementControlAxis
{
    /// <summary>
    /// Reused across reads and rewritten on every call before ReadCurrent.
    /// </summary>
    ExternalAPIProcessingConfig processingConfig = new ExternalAPIProcessingConfig();

    ExternalAPIControlAxis_SerializedConfiguration Config { get { return configuration as ExternalAPIControlAxis_SerializedConfiguration; } }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        // Without a control map or animatable, home stays null and the value is handled as a
        // movement.
        IAnimatableDriverTarget home = controlMap != null && controlMap.animatable != null
            ? controlMap.animatable.GetAnimatableDriver().GetHomeTarget() : null;

        processingConfig.smoothingMaster = Config.smoothingMaster;
        processingConfig.smooth = home is MovementDriverTarget && Config.smoothingMaster > 0;
        // Clearing on read lets one pushed value be consumed by a single read.
        processingConfig.clearOnRead = home is TriggerDriverTarget;
        float value = inputProviders[0].ReadCurrent(processingConfig);

        if (home is TriggerDriverTarget)
        {
            if (value < 0.5f)
            {
                return null;
            }
            onInputCallback?.Invoke();
            return new TriggerDriverTarget(driver);
        }
        if (home is OnOffDriverTarget)
        {
            bool on = value >= 0.5f;
            // Example: with a cached off target, a value of 0.7 invokes the callback; with a
            // cached on target it does not. A cached target of another type never invokes it.
            if (onInputCallback != null && cachedPreInputTarget is OnOffDriverTarget preInput && preInput.on != on)
            {
                onInputCallback();
            }
            return new OnOffDriverTarget(driver, on);
        }
        // Example: 1.3 becomes 1 and −0.2 becomes 0.
        return MakeTarget(driver, Mathf.Clamp01(value));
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
        this.configuration = configuration as ExternalAPIControlAxis_SerializedConfiguration ?? new ExternalAPIControlAxis_SerializedConfiguration();
    }
}
