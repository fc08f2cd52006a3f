/*
 * Holds an audio clip and the source that plays it, and translates between the timeline's
 * milliseconds and the source's seconds. RecieveUnityAudioBehaviours is the entry point for a
 * clip. It records the clip's rounded length, its error state and hash, applies the master volume,
 * and then rebuilds a peak cache of one value per 32 frames. MinimizeChannels reads that cache
 * when a view asks for a given number of columns. Play, Pause and the offset setter do nothing
 * while no source is set.
 */
using System;
using Newtonsoft.Json;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// An audio clip on the timeline, played through its own audio source. Keeps a reduced copy of
/// the sample peaks for drawing waveforms.
/// </summary>
public class BotAudioEffector : BotMediaEffector
{
    /// <summary>
    /// Source frames folded into one cached waveform peak.
    /// </summary>
    private const int waveformFramesPerPeak = 32;

    [JsonIgnore] public AudioClip audioClip;
    [JsonIgnore] public AudioSource audioSource;

    /// <summary>
    /// Stays false until GenerateWaveform completes; a load error also clears it, so views should
    /// check it before calling MinimizeChannels.
    /// </summary>
    [JsonIgnore] public bool hasWaveformData { get; private set; } = false;
    [JsonIgnore] public bool cachedWaveformIsStereo { get; private set; } = false;
    [JsonIgnore] public int cachedWaveformChannelSampleCount { get; private set; } = 0;
    /// <summary>
    /// The right array is allocated even for mono clips and stays all zero, so MinimizeChannels can
    /// read both arrays without checking the channel count.
    /// </summary>
    [JsonIgnore] private float[] cachedWaveformLeft = new float[0];
    [JsonIgnore] private float[] cachedWaveformRight = new float[0];

    [JsonIgnore] public override IMediaProvider MediaProvider => MediaManager.Instance;

    public BotAudioEffector(AudioClip audioClip, AudioSource audioSource, MediaPath path) : base(path)
    {
        // The driver is created before the clip is received, so the driver exists by the time
        // playback state is set up.
        this.botMediaAnimatableDriver = new BotMediaAnimatableDriver(this);
        RecieveUnityAudioBehaviours(audioClip, audioSource, path);
    }

    /// <summary>
    /// Leaves the driver unset; InitAsRestored creates it if it is still missing.
    /// </summary>
    public BotAudioEffector() { }

    public override void InitAsRestored()
    {
        if (botMediaAnimatableDriver == null)
        {
            this.botMediaAnimatableDriver = new BotMediaAnimatableDriver(this);
        }
        base.InitAsRestored();
    }

    /// <summary>
    /// Takes a newly loaded clip and source. Returns true only if an earlier clip existed and its
    /// length differs; the first load always returns false.
    /// </summary>
    public bool RecieveUnityAudioBehaviours(AudioClip audioClip, AudioSource audioSource, MediaPath path)
    {
        this.mediaPath = path;
        // Seconds become rounded milliseconds, so 2.3456 s gives 2346; a null clip gives a length
        // of 0.
        long newLength = audioClip == null ? 0 : (long)Math.Round(audioClip.length * 1000f);
        // This is evaluated before lengthInMS is overwritten, so it compares the new length
        // against the previous clip's length.
        bool changed = this.audioClip != null && newLength != lengthInMS;

        // A replaced source is stopped so the old clip does not keep playing alongside the new
        // one.
        if (this.audioSource != null && this.audioSource != audioSource)
        {
            this.audioSource.Stop();
        }

        this.audioClip = audioClip;
        this.audioSource = audioSource;
        this.lengthInMS = newLength;
        // While hasError is set, the media driver ignores targets and stop requests.
        hasError = audioClip == null || audioSource == null;
        errorString = hasError ? "Audio could not be loaded" : "";
        lastOnFileHash = AudioHashUtility.GetAudioHash(audioClip);

        UpdateClipVolumeFromMasterVolume(MediaManager.Instance.GetMasterVolume());
        GenerateWaveform();
        return changed;
    }

    public void RecieveErrorOnClipAndSource(string error)
    {
        hasError = true;
        errorString = error;
        hasWaveformData = false;
    }

    /// <summary>
    /// Caches the largest absolute sample of each run of frames, per channel (the second channel
    /// only for stereo), and tells the views.
    /// </summary>
    private void GenerateWaveform()
    {
        // The flag is cleared first, so a missing clip or a failed read leaves no usable cache,
        // even though the old arrays remain.
        hasWaveformData = false;
        if (audioClip == null || audioClip.samples <= 0 || audioClip.channels <= 0)
        {
            return;
        }

        int channels = audioClip.channels;
        float[] data = new float[audioClip.samples * channels];
        if (!audioClip.GetData(data, 0))
        {
            return;
        }

        cachedWaveformIsStereo = channels > 1;
        // This is ceiling division: 100 frames give (100+31)/32 = 4 peaks, and the last peak
        // covers only frames 96–99.
        cachedWaveformChannelSampleCount = (audioClip.samples + waveformFramesPerPeak - 1) / waveformFramesPerPeak;
        cachedWaveformLeft = new float[cachedWaveformChannelSampleCount];
        cachedWaveformRight = new float[cachedWaveformChannelSampleCount];
        for (int frame = 0; frame < audioClip.samples; frame++)
        {
            int peak = frame / waveformFramesPerPeak;
            // Samples are interleaved, so a frame's first channel sits at frame*channels; channels
            // past the second are ignored.
            cachedWaveformLeft[peak] = Mathf.Max(cachedWaveformLeft[peak], Mathf.Abs(data[frame * channels]));
            if (cachedWaveformIsStereo)
            {
                cachedWaveformRight[peak] = Mathf.Max(cachedWaveformRight[peak], Mathf.Abs(data[frame * channels + 1]));
            }
        }

        hasWaveformData = true;
        EventsManager.Instance.SendEvent(new UIEvent_AudioEffectorWaveformGenerated(this));
    }

    /// <summary>
    /// Folds the cached peaks from offsetSampleCount up to maxOffset into totalSamples columns of
    /// left and right, each the largest peak in its share of the range.
    /// </summary>
    public void MinimizeChannels(float[] left, float[] right, int totalSamples, int offsetSampleCount, int maxOffset)
    {
        if (!hasWaveformData || totalSamples <= 0)
        {
            return;
        }
        offsetSampleCount = Mathf.Clamp(offsetSampleCount, 0, cachedWaveformChannelSampleCount);
        maxOffset = Mathf.Clamp(maxOffset, offsetSampleCount, cachedWaveformChannelSampleCount);
        int range = maxOffset - offsetSampleCount;

        for (int column = 0; column < totalSamples; column++)
        {
            // The multiply is done in long so a large range times column cannot overflow. With
            // range 10 and 4 columns, the slices are 0–2, 2–5, 5–7 and 7–10.
            int start = offsetSampleCount + (int)((long)range * column / totalSamples);
            int end = offsetSampleCount + (int)((long)range * (column + 1) / totalSamples);
            // With more columns than peaks, an empty slice is widened to one peak; when the range
            // is 0, the column stays 0.
            if (end <= start)
            {
                end = Math.Min(start + 1, maxOffset);
            }
            float leftPeak = 0f;
            float rightPeak = 0f;
            for (int i = start; i < end; i++)
            {
                leftPeak = Mathf.Max(leftPeak, cachedWaveformLeft[i]);
                rightPeak = Mathf.Max(rightPeak, cachedWaveformRight[i]);
            }
            left[column] = leftPeak;
            right[column] = rightPeak;
        }
    }

    public override long GetPlaybackTimeFromStart()
    {
        if (audioSource == null) { return 0; }
        return (long)Math.Round(audioSource.time * 1000f);
    }

    public override void Pause()
    {
        if (audioSource != null)
        {
            audioSource.Pause();
        }
    }

    public override void Play()
    {
        if (audioSource != null)
        {
            audioSource.Play();
        }
    }

    public override bool IsPlaying()
    {
        return audioSource != null && audioSource.isPlaying;
    }

    /// <summary>
    /// Offsets past the clip's end are held at its end.
    /// </summary>
    public override void SetPlaybackOffsetFromStart(long offset)
    {
        if (audioSource == null || audioClip == null) { return; }
        // Milliseconds become seconds; negative offsets are held at 0.
        audioSource.time = Mathf.Clamp(offset / 1000f, 0f, audioClip.length);
    }

    public override AudioSource GetAudioSource()
    {
        return audioSource;
    }

    public override void Destroy()
    {
        if (audioSource != null)
        {
            audioSource.Stop();
            // Only the AudioSource component is destroyed, not its GameObject. The field is then
            // nulled, so later playback calls do nothing.
            UnityEngine.Object.Destroy(audioSource);
        }
        audioSource = null;
    }

    public override void UpdateClipVolumeFromMasterVolume(float volume)
    {
        if (audioSource != null)
        {
            audioSource.volume = volume;
        }
    }
}
