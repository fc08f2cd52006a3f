// Stand-in for DOTween: controlling a tween (kill, complete, play, pause, goto) and asking its state.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) t.KillTween(complete);
        }

        public static void Complete(this Tween t)
        {
            if (t == null || !t.active || t.IsInfinite) return;
            t.elapsedDelay = t.delay;
            t.MoveTo(t.FullDuration, true);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.playing)
            {
                t.playing = true;
            }
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.playing = false;
            return t;
        }

        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t == null || !t.active) return;
            t.elapsedDelay = includeDelay ? 0f : t.delay;
            t.completedLoops = 0;
            t.complete = false;
            if (t.started) t.MoveTo(0f, false);
            t.playing = true;
        }

        /// <summary>Sends the tween to a time (loops included, delay excluded), paused unless andPlay.</summary>
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || !t.active) return;
            t.elapsedDelay = t.delay;
            t.playing = andPlay;
            t.MoveTo(to, false);
        }

        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing;
        public static bool IsComplete(this Tween t) => t != null && t.complete;

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null) return 0f;
            if (!includeLoops) return t.duration;
            return t.loops < 0 ? float.PositiveInfinity : t.FullDuration;
        }
    }
}
