// Stand-in for MinimizedTimeCode: the LTC frame rates, as chosen in settings (StandardFrameRate) and as decoded (FrameRate).
namespace MinimizedTimeCode
{
    public enum StandardFrameRate
    {
        FPS24,
        FPS25,
        FPS2997,
        FPS30,
    }

    public enum FrameRate
    {
        FPS24,
        FPS25,
        FPS2997,
        FPS30,
    }

    public static class FrameRateExtensions
    {
        public static float AsFloat(this FrameRate frameRate)
        {
            switch (frameRate)
            {
                case FrameRate.FPS24:
                    return 24f;
                case FrameRate.FPS25:
                    return 25f;
                case FrameRate.FPS2997:
                    return 29.97f;
                default:
                    return 30f;
            }
        }
    }
}
