/*
 * Encodes Unity AudioClip sample data as an in-memory 16-bit PCM WAV file. The async methods read
 * the clip's interleaved floats and properties before Task.Run, so only plain arrays and ints
 * reach the background conversion. ConvertAudioDataToWavBytes clamps and scales each sample to a
 * short, then writes a 44-byte RIFF header followed by the sample bytes.
 */
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

public static class WavExportUtility
{
    public static async Task<byte[]> ConvertAudioClipToWavBytesAsync(AudioClip clip)
    {
        if (clip == null) throw new System.ArgumentNullException(nameof(clip));

        // Samples are interleaved, so a stereo clip of 1000 frames yields 2000 floats.
        int totalSamples = clip.samples * clip.channels;

        float[] clipData = new float[totalSamples];

        bool success = clip.GetData(clipData, 0);
        if (!success)
        {
            throw new System.Exception("Failed to get clip data.");
        }

        // Copied into locals so the background lambda uses plain ints and the array, not the clip.
        int channels = clip.channels;
        int frequency = clip.frequency;

        // Offload the conversion to a background thread
        byte[] result = await Task.Run(() =>
        {
            return ConvertAudioDataToWavBytes(channels, frequency, clipData);
        });

        return result;
    }

    public static async Task<byte[]> ConvertAudioSourceToWavBytesAsync(AudioSource source)
    {
        if (source == null) throw new System.ArgumentNullException(nameof(source));

        AudioClip clip = source.clip;
        if (clip == null) throw new System.ArgumentException("The AudioSource does not have an AudioClip.", nameof(source));

        // Offload to the overload accepting AudioClip
        return await ConvertAudioClipToWavBytesAsync(clip);
    }

    // Synchronous byte array version for backward compatibility
    public static byte[] ConvertAudioDataToWavBytes(int channels, int frequency, float[] data)
    {
        int bitsPerSample = 16; // Standard wav bit depth

        // Calculate byte rate and block align
        int byteRate = frequency * channels * bitsPerSample / 8;

        // Convert float samples to 16-bit PCM
        short[] intData = new short[data.Length];
        for (int i = 0; i < data.Length; i++)
        {
            // 1.0 maps to 32767 and -1.0 to -32767, so short.MinValue is never produced.
            float sample = Mathf.Clamp(data[i], -1.0f, 1.0f);
            intData[i] = (short)(sample * short.MaxValue);
        }

        byte[] audioData = new byte[intData.Length * 2];
        // BlockCopy counts in bytes, which is why the buffer holds two bytes per sample.
        System.Buffer.BlockCopy(intData, 0, audioData, 0, audioData.Length);

        int dataChunkSize = audioData.Length;
        int fileSize = 36 + dataChunkSize; // fileSize = 4 + (8 + 16) + (8 + dataChunkSize)
        // The initial capacity is the header size, 12 RIFF + 24 fmt + 8 data-chunk bytes = 44,
        // plus the sample data.
        using (var memoryStream = new MemoryStream(44 + dataChunkSize))
        using (var writer = new BinaryWriter(memoryStream))
        {
            // RIFF header
            writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size counts everything after this field, so 176400 data bytes give 176436;
            // BinaryWriter writes ints and shorts little-endian.
            writer.Write(fileSize);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVE"));

            // fmt subchunk
            writer.Write(System.Text.Encoding.ASCII.GetBytes("fmt "));
            writer.Write(16); // Subchunk1Size for PCM
            writer.Write((short)1); // AudioFormat (1 = PCM)
            writer.Write((short)channels);
            writer.Write(frequency);
            writer.Write(byteRate);
            writer.Write((short)(channels * bitsPerSample / 8)); // BlockAlign
            writer.Write((short)bitsPerSample);

            // data subchunk
            writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            writer.Write(dataChunkSize);
            writer.Write(audioData);

            // Return the memory stream bytes directly
            return memoryStream.ToArray();
        }
    }
}
