// Stand-in for MinimizedTimeCode: the component that decodes LTC from an audio input. While enabled it
// records its device (UnityEngine.Microphone), reads the new samples of its channel each frame, decodes
// the bi-phase mark bits into 80-bit frames ending in the sync word and raises each frame's timecode.
using System;
using UnityEngine;

namespace MinimizedTimeCode
{
    public class LtcTimecodeSource : MonoBehaviour
    {
        private const ushort SYNC_WORD = 0x3FFD;

        public event Action<Timecode> FrameDecodedCallback;

        public string Device { get; private set; }
        public StandardFrameRate FrameRate { get; private set; }
        public int Channel { get; private set; }

        private AudioClip clip;
        private int readPosition;
        private readonly bool[] bits = new bool[80];
        private bool level;
        private bool halfBit;
        private int samplesSinceEdge;

        public void SetDevice(string device)
        {
            Device = device;
        }

        public void SetFrameRate(StandardFrameRate frameRate)
        {
            FrameRate = frameRate;
        }

        public void SetChannel(int channel)
        {
            Channel = channel;
        }

        private void OnEnable()
        {
            if (!string.IsNullOrEmpty(Device))
            {
                clip = Microphone.Start(Device, true, 1, AudioSettings.outputSampleRate);
                readPosition = 0;
                Array.Clear(bits, 0, bits.Length);
                halfBit = false;
                samplesSinceEdge = 0;
            }
        }

        private void OnDisable()
        {
            if (clip != null)
            {
                Microphone.End(Device);
                clip = null;
            }
        }

        private void Update()
        {
            if (clip == null)
            {
                return;
            }
            int position = Microphone.GetPosition(Device);
            int count = (position - readPosition + clip.samples) % clip.samples;
            if (count == 0 || Channel >= clip.channels)
            {
                return;
            }
            float[] data = new float[count * clip.channels];
            clip.GetData(data, readPosition);
            readPosition = position;
            // A bit lasts 1/80 of a frame; a transition half a bit after the last one is half of a 1.
            float bitLength = clip.frequency / (((MinimizedTimeCode.FrameRate)FrameRate).AsFloat() * 80f);
            for (int i = 0; i < count; i++)
            {
                float sample = data[i * clip.channels + Channel];
                samplesSinceEdge++;
                if ((level && sample < -0.05f) || (!level && sample > 0.05f))
                {
                    level = !level;
                    Transition(samplesSinceEdge, bitLength);
                    samplesSinceEdge = 0;
                }
            }
        }

        // Bi-phase mark: every bit starts with a transition, and a 1 has a second one in its middle.
        private void Transition(int length, float bitLength)
        {
            if (length > bitLength * 0.75f)
            {
                if (length < bitLength * 1.5f)
                {
                    Bit(false);
                }
                halfBit = false;
            }
            else if (halfBit)
            {
                Bit(true);
                halfBit = false;
            }
            else
            {
                halfBit = true;
            }
        }

        // Bits arrive least significant first; a frame is whole when its last 16 bits are the sync word.
        private void Bit(bool bit)
        {
            Array.Copy(bits, 1, bits, 0, bits.Length - 1);
            bits[bits.Length - 1] = bit;
            int sync = 0;
            for (int i = 64; i < 80; i++)
            {
                sync = sync << 1 | (bits[i] ? 1 : 0);
            }
            if (sync == SYNC_WORD)
            {
                OnFrameDecoded(new Timecode(Bcd(48, 4, 56, 2), Bcd(32, 4, 40, 3), Bcd(16, 4, 24, 3), Bcd(0, 4, 8, 2)));
            }
        }

        private int Bcd(int units, int unitBits, int tens, int tensBits)
        {
            return Field(units, unitBits) + 10 * Field(tens, tensBits);
        }

        private int Field(int start, int length)
        {
            int value = 0;
            for (int i = 0; i < length; i++)
            {
                value |= (bits[start + i] ? 1 : 0) << i;
            }
            return value;
        }

        // Hands a decoded frame to the listeners while the source is enabled.
        protected void OnFrameDecoded(Timecode timecode)
        {
            if (enabled)
            {
                FrameDecodedCallback?.Invoke(timecode);
            }
        }
    }
}
