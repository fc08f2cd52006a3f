/*
 * Holds control values delivered through RecieveValue, with connection tied to the API server
 * being live. ReadCurrent returns the held value, or 0 when none is held or the server is down.
 * The value can optionally be smoothed and optionally cleared after reading. Enable, Disable,
 * Dispose, and recording start and end all drop the held value.
 */
using Newtonsoft.Json;
using JalveVio.Bottango;
using UnityEngine;

public class ControlMapInputProvider_RestAPI : IControlMapInputProvider
{
    public static readonly Vector2 rampRangeMin = new Vector2(0.02f, 10f);
    public static readonly Vector2 rampRangeMax = new Vector2(1, 50f);
    public static readonly Vector2 rampChangeRate = new Vector2(3, 125);

    [JsonProperty]
    public string inputIdentifier;

    /// <summary>
    /// Persisted type reported by GetControlValueType; the control map compares it with slot 0's
    /// type when a slot is rebound.
    /// </summary>
    [JsonProperty]
    public LiveInputUtilities.ControlValueType expectedValueType;

    [JsonIgnore]
    private InputSmoother smoother;
    [JsonIgnore]
    private float? lastRecievedValue;



    public IControlMapInputProvider Clone()
    {
        ControlMapInputProvider_RestAPI newControlMapInputProvider = new ControlMapInputProvider_RestAPI();
        newControlMapInputProvider.inputIdentifier = inputIdentifier;
        newControlMapInputProvider.expectedValueType = expectedValueType;

        newControlMapInputProvider.Restore();

        return newControlMapInputProvider;
    }

    public bool Connected()
    {
        return APIManager.Instance.ServerLive;
    }

    public void Disable()
    {
        lastRecievedValue = null;
    }

    public void Dispose()
    {
        lastRecievedValue = null;
    }

    public void Enable()
    {
        lastRecievedValue = null;
    }

    public void FinalizeAtRecordingEnd()
    {
        lastRecievedValue = null;
    }

    public LiveInputUtilities.ControlValueType GetControlValueType()
    {
        return expectedValueType;
    }

    public string GetDisplayName()
    {
        return "API: " + inputIdentifier;
    }

    public void Initialize()
    {
        lastRecievedValue = null;
        smoother = new InputSmoother();
    }

    public void InitializeForRecordingWillBegin(long? expectedRecordingTime)
    {
        //dump any values that we may have recieved while paused
        lastRecievedValue = null;
    }

    public float ReadCurrent(IControlMapInputProviderProcessingConfig processingConfig = null)
    {
        if(!Connected())
        {
            return 0;
        }
        // With no held value, the read is 0.
        var tempValue = lastRecievedValue ?? 0;

        if (processingConfig != null)
        {
            if (processingConfig is ExternalAPIProcessingConfig)
            {
                float newValue;

                // Smoothing is optional per config, and clearOnRead then drops the value. Example:
                // with smoothing off, receiving 0.7 and reading with clearOnRead gives 0.7, and
                // the next read gives 0 until a new value arrives.
                if ((processingConfig as ExternalAPIProcessingConfig).smooth)
                {
                    newValue = smoother.Update(tempValue, (processingConfig as ExternalAPIProcessingConfig).smoothingMaster,
                     rampChangeRate, rampRangeMin, rampRangeMax, (processingConfig as ExternalAPIProcessingConfig).smoothingClampRange);
                }
                else
                {
                    newValue = tempValue;
                }

                if ((processingConfig as ExternalAPIProcessingConfig).clearOnRead)
                {
                    lastRecievedValue = null;
                }

                return newValue;
            }
        }
        // Without an ExternalAPIProcessingConfig, the held value is returned raw and kept.
        return tempValue;
    }

    public void RecieveValue(float value)
    {
        lastRecievedValue = value;
    }

    public void Restore() {
        
        smoother = new InputSmoother();
    }

    public bool ImmediateReadable()
    {
        return false;
    }
}
