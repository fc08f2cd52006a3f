using System.IO;
using UnityEngine;

/// <summary>
/// Writes an audio clip to disk as a 16-bit PCM WAV file.
/// </summary>
public static class AudioClipWavGenerator
{
    /// <summary>
    /// The ".wav" extension is added when the path lacks it; missing folders are created and an
    /// existing file is replaced. Returns whether the file was written.
    /// </summary>
    public static bool Save(string path, AudioClip clip)
    {
        if (clip == null || string.IsNullOrEmpty(path))
        {
            Debug.LogWarning("No audio clip or path to save the WAV file to.");
            return false;
        }
        if (!path.ToLowerInvariant().EndsWith(".wav"))
        {
            path += ".wav";
        }

        float[] samples = new float[clip.samples * clip.channels];
        if (!clip.GetData(samples, 0))
        {
            Debug.LogWarning("Cannot get audio data to save " + path);
            return false;
        }

        string directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        File.WriteAllBytes(path, WavExportUtility.ConvertAudioDataToWavBytes(clip.channels, clip.frequency, samples));
        return true;
    }
}
