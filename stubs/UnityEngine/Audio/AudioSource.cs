// Stand-in for the Unity engine: plays a clip on a clock that follows Time.unscaledTime (no sound is
// output); the spectrum data is really worked out from the clip's samples at the play position.
namespace UnityEngine
{
    /// <summary>
    /// The play position is kept as a mark (markPosition at markTime) and is advanced only by Sync,
    /// which position reads, Play and Pause call first. Stop and clip changes reset it to 0.
    /// GetSpectrumData reads the clip's samples ending at the synced timeSamples, applies the
    /// window and runs Fft on them.
    /// </summary>
    public class AudioSource : Behaviour
    {
        private AudioClip clipValue;
        [System.NonSerialized]
        private bool playing;
        [System.NonSerialized]
        private double markPosition;
        [System.NonSerialized]
        private float markTime;

        public float volume = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float spatialBlend;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        public AudioClip clip
        {
            get { return clipValue; }
            set
            {
                if (clipValue != value)
                {
                    Stop();
                    clipValue = value;
                }
            }
        }

        public bool isPlaying
        {
            get
            {
                Sync();
                return playing;
            }
        }

        /// <summary>Play position in seconds.</summary>
        public float time
        {
            get
            {
                Sync();
                return (float)markPosition;
            }
            set
            {
                Sync();
                float length = clipValue != null ? clipValue.length : 0f;
                markPosition = Mathf.Clamp(value, 0f, length);
            }
        }

        /// <summary>Play position in sample frames.</summary>
        public int timeSamples
        {
            get { return clipValue != null ? (int)(time * clipValue.frequency) : 0; }
            set
            {
                if (clipValue != null)
                {
                    time = (float)value / clipValue.frequency;
                }
            }
        }

        /// <summary>Starts playing from the current position (0 after Stop or the clip's end).</summary>
        public void Play()
        {
            Sync();
            if (clipValue == null)
            {
                return;
            }
            playing = true;
            markTime = Time.unscaledTime;
        }

        public void Stop()
        {
            playing = false;
            markPosition = 0;
        }

        public void Pause()
        {
            Sync();
            if (playing)
            {
                playing = false;
            }
        }

        /// <summary>Starts the clip when the source becomes active, if playOnAwake is set.</summary>
        internal override void EngineActivate()
        {
            base.EngineActivate();
            if (playOnAwake && enabled && clipValue != null)
            {
                Play();
            }
        }

        internal override void EngineDeactivate(bool destroying)
        {
            base.EngineDeactivate(destroying);
            Stop();
        }

        /// <summary>
        /// Enabling the component again does not start a playOnAwake clip here, unlike Unity, which
        /// plays it each time it is enabled.
        /// </summary>
        internal override void OnEnabledChanged(bool value)
        {
            base.OnEnabledChanged(value);
            if (!value)
            {
                Stop();
            }
        }

        /// <summary>Brings the position up to now, looping or ending at the clip's end.</summary>
        private void Sync()
        {
            float now = Time.unscaledTime;
            if (!playing || clipValue == null)
            {
                markTime = now;
                return;
            }
            markPosition += now - markTime;
            markTime = now;
            double length = clipValue.length;
            if (markPosition >= length)
            {
                if (loop && length > 0)
                {
                    markPosition %= length;
                }
                else
                {
                    Stop();
                }
            }
        }

        /// <summary>
        /// Magnitudes of samples.Length frequency bands (0 to half the clip rate) of a channel around the
        /// play position, from a windowed FFT over twice that many samples; all zero when nothing plays.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            int n = samples.Length * 2;
            // Any power of two from 64 up is accepted, while Unity also rejects lengths above
            // 8192.
            if ((samples.Length & (samples.Length - 1)) != 0 || samples.Length < 64)
            {
                throw new System.ArgumentException("GetSpectrumData: the array length must be a power of two of at least 64.");
            }
            double[] re = new double[n];
            double[] im = new double[n];
            if (!Audible())
            {
                System.Array.Clear(samples, 0, samples.Length);
                return;
            }
            long end = timeSamples;
            for (int i = 0; i < n; i++)
            {
                re[i] = Heard(end - n + i, channel) * Window(window, i, n);
            }
            Fft(re, im);
            for (int k = 0; k < samples.Length; k++)
            {
                samples[k] = (float)(System.Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / samples.Length);
            }
        }

        private bool Audible()
        {
            return isPlaying && !mute && clipValue != null && clipValue.samples > 0;
        }

        // A playing clip's sample as heard: 0 outside a non-looping clip.
        private float Heard(long frame, int channel)
        {
            if (loop)
            {
                frame = ((frame % clipValue.samples) + clipValue.samples) % clipValue.samples;
            }
            return clipValue.Sample(frame, System.Math.Min(channel, clipValue.channels - 1)) * volume;
        }

        private static double Window(FFTWindow window, int i, int n)
        {
            double x = 2 * System.Math.PI * i / (n - 1);
            switch (window)
            {
                case FFTWindow.Triangle:
                    return 1 - System.Math.Abs((i - (n - 1) / 2.0) / ((n - 1) / 2.0));
                case FFTWindow.Hamming:
                    return 0.54 - 0.46 * System.Math.Cos(x);
                case FFTWindow.Hanning:
                    return 0.5 - 0.5 * System.Math.Cos(x);
                case FFTWindow.Blackman:
                    return 0.42 - 0.5 * System.Math.Cos(x) + 0.08 * System.Math.Cos(2 * x);
                case FFTWindow.BlackmanHarris:
                    return 0.35875 - 0.48829 * System.Math.Cos(x) + 0.14128 * System.Math.Cos(2 * x) - 0.01168 * System.Math.Cos(3 * x);
                default:
                    return 1;
            }
        }

        // In-place radix-2 FFT.
        private static void Fft(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    (re[i], re[j]) = (re[j], re[i]);
                    (im[i], im[j]) = (im[j], im[i]);
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = -2 * System.Math.PI / len;
                for (int i = 0; i < n; i += len)
                {
                    for (int k = 0; k < len / 2; k++)
                    {
                        double wr = System.Math.Cos(angle * k), wi = System.Math.Sin(angle * k);
                        int a = i + k, b = i + k + len / 2;
                        double xr = re[b] * wr - im[b] * wi, xi = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - xr;
                        im[b] = im[a] - xi;
                        re[a] += xr;
                        im[a] += xi;
                    }
                }
            }
        }
    }
}
