// Stand-in for the Unity engine: the microphones. No capture device exists here, so the device list is
// empty, Start gives no clip (as the engine does for a device it can't open) and nothing records.
namespace UnityEngine
{
    public static class Microphone
    {
        public static string[] devices
        {
            get { return new string[0]; }
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            Debug.LogWarning("Microphone: no capture device '" + deviceName + "' is available.");
            return null;
        }

        public static bool IsRecording(string deviceName)
        {
            return false;
        }

        public static int GetPosition(string deviceName)
        {
            return 0;
        }

        /// <summary>Stops recording on the device; none ever records here.</summary>
        public static void End(string deviceName)
        {
        }
    }
}
