/*
 * Supplies an audio-derived control value from either a named microphone or the audio of a media
 * effector resolved from a saved media path. Only the path, microphone name and mode flag are
 * persisted; Restore resolves the effector and creates a fresh analyzer. A microphone source is
 * held only between InitializeForRecordingWillBegin and FinalizeAtRecordingEnd, when it is checked
 * out from MediaManager and then returned. ReadCurrent runs the analyzer on the active source only
 * when given a processing config.
 */
using Newtonsoft.Json;
using JalveVio.Bottango;
using UnityEngine;

public class ControlMapInputProvider_Audio : IControlMapInputProvider, IMicrophoneCheckOutClient
{
    /// <summary>
    /// Ramp ranges and change rate handed to the analyzer's smoother.
    /// </summary>
    public static readonly Vector2 rampRangeMin = new Vector2(0.05f, 0.2f);
    public static readonly Vector2 rampRangeMax = new Vector2(1.5f, 5f);
    public static readonly Vector2 rampChangeRate = new Vector2(3, 70);

    [JsonProperty]
    private MediaPath mediaPath;
    [JsonProperty]
    public string microphoneDeviceName;
    [JsonProperty]
    public bool useMicrophone = false;

    [JsonIgnore]
    public BotMediaEffector mediaEffector;
    [JsonIgnore]
    private AudioInputAnalyzer audioInputAnalyzer;
    [JsonIgnore]
    private AudioSource checkedOutMicAudioSource;

    /// <summary>
    /// Copies the persisted fields and then restores, so the copy resolves its own effector and
    /// analyzer. A checked-out microphone source is not carried over.
    /// </summary>
    public IControlMapInputProvider Clone()
    {
        ControlMapInputProvider_Audio newControlMapInputProvider = new ControlMapInputProvider_Audio();
        newControlMapInputProvider.mediaPath = mediaPath;
        newControlMapInputProvider.microphoneDeviceName = microphoneDeviceName;
        newControlMapInputProvider.useMicrophone = useMicrophone;
        newControlMapInputProvider.Restore();

        return newControlMapInputProvider;
    }

    public bool Connected()
    {
        if (useMicrophone)
        {
            // Microphone mode is connected only when the saved name matches a device currently
            // listed by Unity's Microphone. A null or empty name is never connected.
            if (microphoneDeviceName != null && microphoneDeviceName != string.Empty)
            {
                foreach (var microphone in Microphone.devices)
                {
                    if (microphone == microphoneDeviceName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        else
        {
            return mediaEffector != null;
        }
    }

    public void Disable()
    {
        
    }

    public void Dispose()
    {
        
    }

    public void Enable()
    {
        
    }

    public string GetDisplayName()
    {
        if(useMicrophone)
        {
            return "Microphone: " + microphoneDeviceName;
        }
        else
        {
            if (mediaEffector == null)
                return "Unknown Media File";
            else
                if (mediaEffector.mediaPath == null)
                return "Unknown Media File";
            else
                return "Audio Track: " + mediaEffector.mediaPath.GetName(true);
        }
    }

    public void Initialize()
    {
        audioInputAnalyzer = new AudioInputAnalyzer();
    }

    /// <summary>
    /// Without a config, the last computed finalData is returned unchanged. In microphone mode, 0
    /// is returned until a source has been checked out for recording.
    /// </summary>
    public float ReadCurrent(IControlMapInputProviderProcessingConfig processingConfig = null)
    {
        if (!Connected())
        {
            return 0;
        }

        if (processingConfig != null)
        {
            if (useMicrophone)
            {
                if (checkedOutMicAudioSource == null)
                {
                    return 0;
                }
                else
                {
                    audioInputAnalyzer.Update(checkedOutMicAudioSource, processingConfig as AudioInputAnalyzer.AudioInputAnalysisConfig);
                }
            }
            else
            {
                audioInputAnalyzer.Update(mediaEffector.GetAudioSource(), processingConfig as AudioInputAnalyzer.AudioInputAnalysisConfig);
            }
        }
        return audioInputAnalyzer.finalData;
    }

    public float[] ReadCurrentBandData()
    {
        return audioInputAnalyzer.bandData;
    }

    public void Restore()
    {
        mediaEffector = MediaManager.Instance.GetMediaEffectorForPath(mediaPath);

        audioInputAnalyzer = new AudioInputAnalyzer();
    }

    public void RecieveMediaPath(MediaPath mediaPath)
    {
        mediaEffector = MediaManager.Instance.GetMediaEffectorForPath(mediaPath);
        this.mediaPath = mediaPath;
        // Choosing a media path clears microphone mode and the microphone name.
        useMicrophone = false;
        microphoneDeviceName = null;
    }

    public void RecieveMicrophone(string microphone)
    {
        // Any current checkout is returned before switching, and the media selection is cleared.
        if (checkedOutMicAudioSource != null)
        {
            MediaManager.Instance.ReturnMicrophoneCheckout(this);
            checkedOutMicAudioSource = null;
        }

        useMicrophone = true;
        microphoneDeviceName = microphone;
        mediaEffector = null;
        mediaPath = null;
    }

    public void InitializeForRecordingWillBegin(long? expectedRecordingTime)
    {
        if (useMicrophone)
        {
            // The provider passes itself along with the expected recording time, and the same
            // instance is used to return the checkout at recording end.
            checkedOutMicAudioSource = MediaManager.Instance.GetAudioSourceForMicrophone(microphoneDeviceName, this, expectedRecordingTime);
        }
    }

    public void FinalizeAtRecordingEnd()
    {
        if (useMicrophone)
        {
            MediaManager.Instance.ReturnMicrophoneCheckout(this);
            checkedOutMicAudioSource = null;
        }
    }

    public LiveInputUtilities.ControlValueType GetControlValueType()
    {
        return LiveInputUtilities.ControlValueType.Audio;
    }

    public bool ImmediateReadable()
    {
        return true;
    }
}
