using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Hash of the WAV file that the I2S audio export writes for a clip. It is written beside the WAV
/// on the SD card and sent when the audio effector registers, so the driver can tell whether its
/// file still matches the project's audio.
/// </summary>
public static class AudioHashUtility
{
    /// <summary>
    /// Hex characters kept from the digest; short enough to fit in a register command.
    /// </summary>
    private const int HASH_LENGTH = 8;

    /// <summary>
    /// Empty when there is no clip or its data can't be read, so a missing clip never matches a
    /// file on the card.
    /// </summary>
    public static string GetAudioHash(AudioClip clip)
    {
        if (clip == null || clip.samples <= 0 || clip.channels <= 0)
        {
            return string.Empty;
        }

        float[] samples = new float[clip.samples * clip.channels];
        if (!clip.GetData(samples, 0))
        {
            return string.Empty;
        }

        byte[] digest = SHA256.HashData(WavExportUtility.ConvertAudioDataToWavBytes(clip.channels, clip.frequency, samples));
        StringBuilder hash = new StringBuilder(HASH_LENGTH);
        for (int i = 0; hash.Length < HASH_LENGTH; i++)
        {
            hash.Append(digest[i].ToString("x2"));
        }
        return hash.ToString();
    }
}
