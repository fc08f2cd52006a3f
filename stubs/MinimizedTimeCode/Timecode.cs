// Stand-in for MinimizedTimeCode: an LTC timecode value (hours, minutes, seconds, frames).
namespace MinimizedTimeCode
{
    public struct Timecode
    {
        public int Hours;
        public int Minutes;
        public int Seconds;
        public int Frames;

        public Timecode(int hours, int minutes, int seconds, int frames)
        {
            Hours = hours;
            Minutes = minutes;
            Seconds = seconds;
            Frames = frames;
        }

        public override string ToString()
        {
            return string.Format("{0:00}:{1:00}:{2:00}:{3:00}", Hours, Minutes, Seconds, Frames);
        }
    }
}
