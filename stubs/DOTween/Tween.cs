// Stand-in for DOTween: a tween's timeline (delay, loops, ease, callbacks), moved forward by the frame loop or by Goto.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;
        public object target;
        public float timeScale = 1f;

        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal AnimationCurve easeCurve;
        internal bool isRelative;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal Sequence parentSequence;

        internal bool active = true;
        internal bool playing = true;
        internal bool started;
        internal bool complete;
        internal float elapsedDelay;
        internal float elapsed;
        internal int completedLoops;

        /// <summary>Length of all loops (infinite loops count once), without the delay.</summary>
        internal float FullDuration => duration * (loops < 0 ? 1 : Math.Max(1, loops));

        internal bool IsInfinite => loops < 0 && duration > 0f;

        internal float EaseValue(float t)
        {
            if (easeCurve != null) return easeCurve.Evaluate(t);
            return EaseCurves.Evaluate(easeType, t);
        }

        /// <summary>Captures start values the first time the tween is rendered.</summary>
        internal virtual void Startup()
        {
        }

        /// <summary>Sets the tweened value for a position inside one loop (0..duration), already mirrored for yoyo.</summary>
        internal abstract void ApplyAt(float loopPosition, int loopIndex);

        /// <summary>Advances by one frame's time; called by the tween manager.</summary>
        internal void Step(float dt)
        {
            if (!active || !playing) return;
            dt *= timeScale;
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            MoveTo(elapsed + dt, true);
        }

        /// <summary>Renders the tween at a total elapsed time (delay excluded) and fires the callbacks it passes.</summary>
        internal void MoveTo(float to, bool fromUpdate)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            if (to < 0f) to = 0f;
            bool infinite = IsInfinite;
            float full = infinite ? float.PositiveInfinity : FullDuration;
            bool reachesEnd = to >= full;
            if (reachesEnd) to = full;
            int previousLoops = completedLoops;
            elapsed = to;
            if (duration <= 0f) completedLoops = reachesEnd ? Math.Max(1, loops) : 0;
            else completedLoops = reachesEnd ? Math.Max(1, loops) : (int)Math.Floor(to / duration);
            Render(to);
            if (!reachesEnd) complete = false;
            onUpdate?.Invoke();
            // This fires once even when one step passes several loops, while DOTween calls it once
            // for each loop completed.
            if (completedLoops > previousLoops) onStepComplete?.Invoke();
            if (reachesEnd && !complete)
            {
                complete = true;
                if (parentSequence == null) playing = false;
                onComplete?.Invoke();
                if (fromUpdate && autoKill && parentSequence == null) KillTween(false);
            }
        }

        internal void Render(float to)
        {
            if (duration <= 0f)
            {
                ApplyAt(0f, 0);
                return;
            }
            int loopIndex = (int)Math.Floor(to / duration);
            float within = to - loopIndex * duration;
            if (loops >= 0 && loopIndex >= Math.Max(1, loops))
            {
                loopIndex = Math.Max(1, loops) - 1;
                within = duration;
            }
            bool backward = loopType == LoopType.Yoyo && loopIndex % 2 == 1;
            ApplyAt(backward ? duration - within : within, loopIndex);
        }

        internal void KillTween(bool completeFirst)
        {
            if (!active) return;
            if (completeFirst && !complete)
            {
                elapsedDelay = delay;
                MoveTo(IsInfinite ? duration : FullDuration, false);
            }
            active = false;
            playing = false;
            if (this is Sequence sequence) sequence.KillChildren();
            TweenManager.Remove(this);
        }

        internal bool TargetIsGone()
        {
            return target is UnityEngine.Object o && o == null;
        }
    }
}
