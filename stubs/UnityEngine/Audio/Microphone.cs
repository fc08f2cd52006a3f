// Stand-in for the Unity engine: the microphones. A capture device is a WAV file the host names in
// DeviceFiles (the device's name is the file's name); a recording writes the file's samples, looping,
// into its clip in time with the frame loop, at the clip's rate.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Networking;

namespace UnityEngine
{
    public static class Microphone
    {
        private sealed class Recording
        {
            public AudioClip source;
            public AudioClip clip;
            public bool loop;
            public float startTime;
            public long written;
        }

        private static readonly Dictionary<string, Recording> recordings = new Dictionary<string, Recording>();
        private static bool delivering;

        /// <summary>The WAV files the host gives as capture devices.</summary>
        public static string[] DeviceFiles { get; set; }

        public static string[] devices
        {
            get { return (DeviceFiles ?? new string[0]).Select(Path.GetFileName).ToArray(); }
        }

        /// <summary>A clip of lengthSec seconds the device records into from now on; null for a device that isn't there.</summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            string file = (DeviceFiles ?? new string[0]).FirstOrDefault(f => Path.GetFileName(f) == deviceName);
            AudioClip source = null;
            if (file != null && File.Exists(file))
            {
                DownloadHandlerAudioClip reader = new DownloadHandlerAudioClip(file, AudioType.WAV);
                reader.Receive(File.ReadAllBytes(file), file);
                source = reader.audioClip;
            }
            if (source == null || source.loadState != AudioDataLoadState.Loaded)
            {
                Debug.LogWarning("Microphone: no capture device '" + deviceName + "' is available.");
                return null;
            }
            End(deviceName);
            AudioClip clip = AudioClip.Create(deviceName, lengthSec * frequency, source.channels, frequency, false);
            recordings[deviceName] = new Recording { source = source, clip = clip, loop = loop, startTime = Time.unscaledTime };
            if (!delivering)
            {
                EngineLoop.OnFrameUpdate += Deliver;
                delivering = true;
            }
            return clip;
        }

        /// <summary>The sample frame of the clip the device writes next.</summary>
        public static int GetPosition(string deviceName)
        {
            return recordings.TryGetValue(deviceName, out Recording r) ? (int)(r.written % r.clip.samples) : 0;
        }

        public static void End(string deviceName)
        {
            recordings.Remove(deviceName);
        }

        // Writes each recording's samples up to the frame time; a clip that doesn't loop ends its recording when full.
        private static void Deliver()
        {
            foreach (KeyValuePair<string, Recording> pair in recordings.ToArray())
            {
                Recording r = pair.Value;
                int channels = r.clip.channels;
                long now = (long)((Time.unscaledTime - r.startTime) * r.clip.frequency);
                if (!r.loop)
                {
                    now = System.Math.Min(now, r.clip.samples);
                }
                r.written = System.Math.Max(r.written, now - r.clip.samples);
                if (now <= r.written)
                {
                    continue;
                }
                float[] data = new float[(now - r.written) * channels];
                for (long i = 0; i < now - r.written; i++)
                {
                    long at = (r.written + i) * r.source.frequency / r.clip.frequency % r.source.samples;
                    for (int c = 0; c < channels; c++)
                    {
                        data[i * channels + c] = r.source.Sample(at, c);
                    }
                }
                r.clip.SetData(data, (int)(r.written % r.clip.samples));
                r.written = now;
                if (!r.loop && now >= r.clip.samples)
                {
                    recordings.Remove(pair.Key);
                }
            }
        }
    }
}
