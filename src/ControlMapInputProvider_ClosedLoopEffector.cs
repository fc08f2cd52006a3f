/*
 * Reads a monitored effector part's position as an analog control value. Values arrive through
 * RecieveValue, and polling on the part's serial effector starts when recording is about to begin.
 * Polling stops at recording end, on Disable and on Dispose, and runs only when that serial
 * effector supports closed-loop polling. Until a value arrives, ReadCurrent returns the effector
 * driver's current movement target.
 */
using Newtonsoft.Json;
using JalveVio.Bottango;
using UnityEngine;

public class ControlMapInputProvider_ClosedLoopEffector : IControlMapInputProvider
{
    public static readonly Vector2 rampRangeMin = new Vector2(0.02f, 10f);
    public static readonly Vector2 rampRangeMax = new Vector2(1, 50f);
    public static readonly Vector2 rampChangeRate = new Vector2(3, 125);

    [JsonProperty]
    public EffectorPart effectorToMonitor;

    [JsonIgnore]
    private InputSmoother smoother;
    [JsonIgnore]
    private float? lastRecievedValue;

    public IControlMapInputProvider Clone()
    {
        throw new System.NotImplementedException();
    }

    public bool Connected()
    {
        // Connection follows the monitored effector being live and fully connected.
        return effectorToMonitor.LiveAndFullyConnected();
    }

    public void Disable()
    {
        // Each state change clears the last received value, so a stale position is not read later.
        lastRecievedValue = null;

        if (effectorToMonitor.GetSerialEffector()is IClosedLoopSerialEffector)
        {
            (effectorToMonitor.GetSerialEffector() as IClosedLoopSerialEffector).EndPollingPosition();
        }
    }

    public void Dispose()
    {
        lastRecievedValue = null;
        if (effectorToMonitor.GetSerialEffector() is IClosedLoopSerialEffector)
        {
            (effectorToMonitor.GetSerialEffector() as IClosedLoopSerialEffector).EndPollingPosition();
        }
    }

    public void Enable()
    {
        lastRecievedValue = null;
    }

    public void InitializeForRecordingWillBegin(long? expectedRecordingTime)
    {
        lastRecievedValue = null;

        if (effectorToMonitor.GetSerialEffector() is IClosedLoopSerialEffector)
        {
            (effectorToMonitor.GetSerialEffector() as IClosedLoopSerialEffector).BeginPollingPosition();
        }
    }

    public void FinalizeAtRecordingEnd()
    {
        lastRecievedValue = null;

        if (effectorToMonitor.GetSerialEffector() is IClosedLoopSerialEffector)
        {
            (effectorToMonitor.GetSerialEffector() as IClosedLoopSerialEffector).EndPollingPosition();
        }
    }

    public LiveInputUtilities.ControlValueType GetControlValueType()
    {
        return LiveInputUtilities.ControlValueType.Analog;
    }

    public string GetDisplayName()
    {
        return "Effector: " + effectorToMonitor.GetSerialIdentifier();
    }

    public void Initialize()
    {
        lastRecievedValue = null;
        smoother = new InputSmoother();
    }

    public float ReadCurrent(IControlMapInputProviderProcessingConfig processingConfig = null)
    {
        // Falls back to the driver's current target movement when nothing has been received since
        // the last reset.
        return lastRecievedValue ?? (effectorToMonitor.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement;
    }

    public void RecieveValue(float value)
    {
        lastRecievedValue = value;
    }

    public void Restore()
    {
        smoother = new InputSmoother();
    }

    public bool ImmediateReadable()
    {
        return false;
    }
}
