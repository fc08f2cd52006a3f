// Stand-in for DOTween: controlling a tween (kill, goto).
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) t.KillTween(complete);
        }

        /// <summary>Sends the tween to a time (loops included, delay excluded), paused unless andPlay.</summary>
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || !t.active) return;
            t.elapsedDelay = t.delay;
            t.playing = andPlay;
            t.MoveTo(to, false);
        }
    }
}
