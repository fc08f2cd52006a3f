/*
 * Turns an AudioSource's spectrum into a single 0 to 1 control value. Each call runs a per-channel
 * analysis that reads 512 spectrum samples and folds them into 8 bands. It then picks the left,
 * right or averaged stereo bands. Finally it combines the configured target bands by average or
 * peak and passes the result through an InputSmoother using the audio provider's ramp constants.
 * The result is left in finalData and the chosen bands in bandData.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using UnityEngine;

public class AudioInputAnalyzer
{
    /// <summary>
    /// Per-provider processing settings. filter is a floor below which band values read as 0, gain
    /// scales band means, and targetBands are indexes into the 8 bands.
    /// </summary>
    public class AudioInputAnalysisConfig : IControlMapInputProviderProcessingConfig
    {
        public static readonly FFTWindow window = FFTWindow.BlackmanHarris;
        public static readonly float minBandMultiplier = 1;
        public static readonly float maxBandMultiplier = 100f;

        public enum Channels
        {
            Left,
            Right,
            Stereo
        }

        public  enum SamplingStrategy
        {
            Average,
            Peak
        }

        public float filter = 0f;
        public float gain = 10f;
        public float smoothingMaster = 0.2f;
        public List<int> targetBands = new List<int>() { 1, 2, 3 };
        public Channels channels = Channels.Stereo;
        public SamplingStrategy samplingStrategy = SamplingStrategy.Average;
    }

    /// <summary>
    /// Splits one channel's spectrum into 8 bands whose widths double, so higher bands cover more
    /// samples.
    /// </summary>
    private class AudioChannelAnalysis
    {
        public const int bandCount = 8;
        public const int totalSamples = 512;

        int[] samplesPerBand = new int[bandCount];

        float[] sampleData = new float[totalSamples];
        public float[] bandData = new float[bandCount];

        public AudioChannelAnalysis()
        {
            for (int b = 0; b < bandCount; b++)
            {
                // Band widths are 2, 4, 8, 16, 32, 64, 128 and, with 2 added to the last, 258.
                // They sum to exactly 512, so Update consumes every sample.
                int subTotal = (int)Mathf.Pow(2, b) * 2;
                if (b == 7)
                {
                    subTotal += 2;
                }
                samplesPerBand[b] = subTotal;
            }
        }

        public void Update(AudioSource source, int channelIndex, AudioInputAnalysisConfig config)
        {
            source.GetSpectrumData(sampleData, channelIndex, AudioInputAnalysisConfig.window);

            // sum walks through sampleData across all bands, so each band starts where the
            // previous one ended.
            int sum = 0;
            for(int b = 0; b < bandCount; b++)
            {
                float accumulatedValue = 0f;

                int sampleSpan = samplesPerBand[b];

                float smallestSample = config.filter;
                float largestSample = 1f;

                for (int i=0; i < sampleSpan; i++)
                {
                    accumulatedValue += sampleData[sum];
                    sum++;
                }

                accumulatedValue /= sampleSpan;
                bandData[b] = accumulatedValue * config.gain;

                // Wider bands get a larger boost: band 0 covers 2/512 of the spectrum, giving a
                // multiplier of about 1.39, and band 7 covers 258/512, giving about 50.9.
                float bandMultiplier = Mathf.Lerp(AudioInputAnalysisConfig.minBandMultiplier, AudioInputAnalysisConfig.maxBandMultiplier, (sampleSpan / (float)totalSamples));
                bandData[b] *= bandMultiplier;

                bandData[b] = Mathf.Clamp01(bandData[b]);

                // With a filter, values are rescaled from [filter, 1] to [0, 1], and anything at
                // or below the filter becomes 0. Example: filter 0.2 and value 0.6 gives 0.5.
                if (config.filter > 0f)
                {
                    bandData[b] = Mathf.InverseLerp(smallestSample, largestSample, bandData[b]);
                }

                bandData[b] = Mathf.Clamp01(bandData[b]);
            }            
        }
    }

    private AudioChannelAnalysis channelL;
    private AudioChannelAnalysis channelR;

    public  float finalData;
    private InputSmoother finalSmoother;
    public float[] bandData = new float[AudioChannelAnalysis.bandCount];

    public AudioInputAnalyzer()
    {
        channelL = new AudioChannelAnalysis();
        channelR = new AudioChannelAnalysis();
        finalSmoother = new InputSmoother();
    }

    public void Update(AudioSource audioSource, AudioInputAnalysisConfig config)
    {
        if (audioSource == null)
        {
            return;
        }
        // Channel index 0 is read for Left and Stereo, and index 1 for Right and Stereo.
        if(config.channels == AudioInputAnalyzer.AudioInputAnalysisConfig.Channels.Left || 
            config.channels == AudioInputAnalyzer.AudioInputAnalysisConfig.Channels.Stereo)
            channelL.Update(audioSource, 0, config);

        if (config.channels == AudioInputAnalyzer.AudioInputAnalysisConfig.Channels.Right ||
            config.channels == AudioInputAnalyzer.AudioInputAnalysisConfig.Channels.Stereo)
        {
            // A Right request on a clip with one channel rewrites the config itself to Left, so
            // the selection below and later calls use the left analysis.
            if (config.channels == AudioInputAnalyzer.AudioInputAnalysisConfig.Channels.Right && audioSource.clip.channels <= 1)
            {
                config.channels = AudioInputAnalyzer.AudioInputAnalysisConfig.Channels.Left;
            }
            else
            {
                channelR.Update(audioSource, 1, config);
            }
        }
            

        if (config.channels == AudioInputAnalyzer.AudioInputAnalysisConfig.Channels.Left)
        {
            // Left and Right share the analysis's array by reference, while Stereo builds a new
            // array of per-band averages on each call.
            bandData = channelL.bandData;
        }
        else if (config.channels == AudioInputAnalyzer.AudioInputAnalysisConfig.Channels.Right)
        {
            bandData = channelR.bandData;
        }
        else
        {
            bandData = new float[AudioChannelAnalysis.bandCount];
            for (int i = 0; i < AudioChannelAnalysis.bandCount; i++)
            {
                bandData[i] = (channelL.bandData[i] + channelR.bandData[i]) / 2f;
            }
        }

        Vector2 controlRange = new Vector2(0f, 1f);

        // Average divides by the number of target bands, and Peak takes the largest target band,
        // starting from 0. Example: bands 0.2, 0.6 and 0.4 give 0.4 by Average and 0.6 by Peak.
        if (config.samplingStrategy == AudioInputAnalysisConfig.SamplingStrategy.Average)
        {
            float finalValue = 0f;

            for (int i = 0; i < config.targetBands.Count; i++)
            {
                finalValue += bandData[config.targetBands[i]];
            }

            // An empty target list passes 0 to the smoother instead of dividing by zero.
            if (config.targetBands.Count > 0)
            {
                finalData = finalSmoother.Update(finalValue / config.targetBands.Count, config.smoothingMaster,
                ControlMapInputProvider_Audio.rampChangeRate, ControlMapInputProvider_Audio.rampRangeMin, ControlMapInputProvider_Audio.rampRangeMax, controlRange);
            }
            else
            {
                finalData = finalSmoother.Update(finalValue, config.smoothingMaster,
                ControlMapInputProvider_Audio.rampChangeRate, ControlMapInputProvider_Audio.rampRangeMin, ControlMapInputProvider_Audio.rampRangeMax, controlRange);
            }

        }
        else
        {
            float finalValue = 0f;

            for (int i = 0; i < config.targetBands.Count; i++)
            {
                if (finalValue < bandData[config.targetBands[i]])
                {
                    finalValue = bandData[config.targetBands[i]];
                }
            }

            finalData = finalSmoother.Update(finalValue, config.smoothingMaster,
                ControlMapInputProvider_Audio.rampChangeRate, ControlMapInputProvider_Audio.rampRangeMin, ControlMapInputProvider_Audio.rampRangeMax, controlRange);
        }
    }
}
