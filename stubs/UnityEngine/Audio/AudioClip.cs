// Stand-in for the Unity engine: audio held as interleaved float samples, read and written for real.
namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }

    public sealed class AudioClip : Object
    {
        private float[] sampleData = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;

        /// <summary>Length in seconds.</summary>
        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        /// <summary>A silent clip of lengthSamples frames of channels samples each.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
            {
                throw new System.ArgumentException("AudioClip.Create: length, channels and frequency must be greater than zero.");
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            clip.sampleData = new float[lengthSamples * channels];
            return clip;
        }

        /// <summary>A clip whose data could not be decoded.</summary>
        internal static AudioClip CreateFailed(string name)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.loadState = AudioDataLoadState.Failed;
            return clip;
        }

        /// <summary>Fills data with interleaved samples from frame offsetSamples on, wrapping round the clip's end.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || sampleData.Length == 0 || loadState != AudioDataLoadState.Loaded)
            {
                return false;
            }
            int start = Wrap(offsetSamples * channels);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = sampleData[(start + i) % sampleData.Length];
            }
            return true;
        }

        /// <summary>Writes interleaved samples from frame offsetSamples on, wrapping round the clip's end.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || sampleData.Length == 0)
            {
                return false;
            }
            int start = Wrap(offsetSamples * channels);
            int count = System.Math.Min(data.Length, sampleData.Length);
            for (int i = 0; i < count; i++)
            {
                sampleData[(start + i) % sampleData.Length] = data[i];
            }
            return true;
        }

        /// <summary>One channel's sample at a frame, 0 outside the clip.</summary>
        internal float Sample(long frame, int channel)
        {
            if (frame < 0 || frame >= samples || channel < 0 || channel >= channels)
            {
                return 0f;
            }
            return sampleData[frame * channels + channel];
        }

        private int Wrap(int index)
        {
            int n = sampleData.Length;
            return ((index % n) + n) % n;
        }
    }
}
