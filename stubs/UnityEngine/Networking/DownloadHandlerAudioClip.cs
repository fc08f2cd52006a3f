// Stand-in for the Unity engine: turns a downloaded audio file into an AudioClip. WAV (PCM 8/16/24/32-bit
// and float) is really decoded; other formats (Ogg Vorbis, MP3) can't be decoded here and give a clip in
// the Failed load state.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Unlike Unity, this stub has no streamAudio or compressed settings; a decoded clip is created
    /// unstreamed and holds all its sample data.
    /// </summary>
    public class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly string uri;
        private readonly AudioType audioType;

        public AudioClip audioClip { get; private set; }

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            uri = url;
            this.audioType = audioType;
        }

        internal override void Receive(byte[] bytes, string url)
        {
            base.Receive(bytes, url);
            string clipName = Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(uri ?? string.Empty));
            bool looksWav = bytes.Length >= 12 && bytes[0] == 'R' && bytes[1] == 'I' && bytes[2] == 'F' && bytes[3] == 'F';
            audioClip = (audioType == AudioType.WAV || audioType == AudioType.UNKNOWN) && looksWav
                ? DecodeWav(bytes, clipName)
                : AudioClip.CreateFailed(clipName);
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            DownloadHandlerAudioClip handler = www.downloadHandler as DownloadHandlerAudioClip;
            if (handler == null)
            {
                throw new InvalidOperationException("The request has no DownloadHandlerAudioClip.");
            }
            return handler.audioClip;
        }

        /// <summary>Reads a RIFF/WAVE file's fmt and data chunks into a clip; a malformed file gives a Failed clip.</summary>
        private static AudioClip DecodeWav(byte[] bytes, string clipName)
        {
            if (bytes.Length < 12 || bytes[8] != 'W' || bytes[9] != 'A' || bytes[10] != 'V' || bytes[11] != 'E')
            {
                return AudioClip.CreateFailed(clipName);
            }
            int format = 0, channels = 0, rate = 0, bits = 0;
            int pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4);
                int body = pos + 8;
                if (size < 0 || body + size > bytes.Length)
                {
                    size = bytes.Length - body;
                }
                if (id == "fmt " && size >= 16)
                {
                    format = BitConverter.ToUInt16(bytes, body);
                    channels = BitConverter.ToUInt16(bytes, body + 2);
                    rate = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToUInt16(bytes, body + 14);
                    if (format == 0xFFFE && size >= 26)
                    {
                        format = BitConverter.ToUInt16(bytes, body + 24);
                    }
                }
                else if (id == "data" && channels > 0 && rate > 0 && (format == 1 || format == 3))
                {
                    int bytesPerSample = bits / 8;
                    if (bytesPerSample < 1 || bytesPerSample > 8)
                    {
                        break;
                    }
                    int frames = size / (bytesPerSample * channels);
                    if (frames <= 0)
                    {
                        break;
                    }
                    float[] data = new float[frames * channels];
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = ReadSample(bytes, body + i * bytesPerSample, bytesPerSample, format == 3);
                    }
                    AudioClip clip = AudioClip.Create(clipName, frames, channels, rate, false);
                    clip.SetData(data, 0);
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            return AudioClip.CreateFailed(clipName);
        }

        private static float ReadSample(byte[] b, int at, int size, bool isFloat)
        {
            if (isFloat)
            {
                return size == 8 ? (float)BitConverter.ToDouble(b, at) : BitConverter.ToSingle(b, at);
            }
            switch (size)
            {
                case 1:
                    return (b[at] - 128) / 128f;
                case 2:
                    return BitConverter.ToInt16(b, at) / 32768f;
                case 3:
                    return ((b[at] << 8 | b[at + 1] << 16 | b[at + 2] << 24) >> 8) / 8388608f;
                default:
                    return BitConverter.ToInt32(b, at) / 2147483648f;
            }
        }
    }
}
