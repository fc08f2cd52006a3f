using System;

/// <summary>
/// Conversions between frames and milliseconds at a frame rate. Frame 0 is at 0 ms, so at 30 fps
/// frame 15 is 500 ms. Usable as extensions too (frame.FrameToMS(fps)).
/// </summary>
public static class AnimationTimeUtils
{
    public static long FrameToMS(this int frame, float fps)
    {
        return (long)Math.Round(frame * 1000.0 / fps);
    }

    /// <summary>
    /// The nearest frame to a time.
    /// </summary>
    public static int MSToFrame(this long ms, float fps)
    {
        return (int)Math.Round(ms * fps / 1000.0);
    }

    /// <summary>
    /// The last frame that starts at or before a time.
    /// </summary>
    public static int MSFlooredToFrame(this long ms, float fps)
    {
        return (int)Math.Floor(ms * fps / 1000.0 + 1e-9);
    }
}
