// Stand-in for the Unity engine: an imported video asset (its size, frames and length).
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public ulong frameCount { get; }
        public double frameRate { get; }
        public uint width { get; internal set; }
        public uint height { get; internal set; }

        /// <summary>An imported clip of that many frames at that rate (the scene's asset).</summary>
        public VideoClip(ulong frameCount, double frameRate)
        {
            this.frameCount = frameCount;
            this.frameRate = frameRate;
        }

        public double length
        {
            get { return frameRate > 0 ? frameCount / frameRate : 0; }
        }
    }
}
