// Stand-in for MinimizedTimeCode: the component that decodes LTC from an audio input; it keeps its settings, and with no audio here it decodes no frames.
using System;
using UnityEngine;

namespace MinimizedTimeCode
{
    public class LtcTimecodeSource : MonoBehaviour
    {
        public event Action<Timecode> FrameDecodedCallback;

        public string Device { get; private set; }
        public StandardFrameRate FrameRate { get; private set; }
        public int Channel { get; private set; }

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
