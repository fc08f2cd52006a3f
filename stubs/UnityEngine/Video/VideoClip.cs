// Stand-in for the Unity engine: an imported video asset (its size, frames and length).
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public ulong frameCount { get; internal set; }
        public double frameRate { get; internal set; }
        public uint width { get; internal set; }
        public uint height { get; internal set; }

        public double length
        {
            get { return frameRate > 0 ? frameCount / frameRate : 0; }
        }
    }
}
