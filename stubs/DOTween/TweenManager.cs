// Stand-in for DOTween: the list of live tweens, advanced once per engine frame, but for the manual ones, which only Goto moves.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static bool hooked;

        internal static void Add(Tween t)
        {
            tweens.Add(t);
            if (!hooked)
            {
                hooked = true;
                EngineLoop.OnFrameUpdate += OnFrame;
            }
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        internal static bool IsTweening(object target)
        {
            return tweens.Exists(t => t.active && t.playing && t.target == target);
        }

        internal static void Kill(object target, bool complete)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.target == target) t.KillTween(complete);
            }
        }

        private static void OnFrame()
        {
            Advance(Time.deltaTime, Time.unscaledDeltaTime);
        }

        internal static void Advance(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active || t.parentSequence != null) continue;
                // Only Manual tweens are skipped, so Late and Fixed tweens step in the same frame
                // call with the frame's delta, not in LateUpdate or FixedUpdate as in DOTween.
                if (t.updateType == UpdateType.Manual) continue;
                if (t.TargetIsGone())
                {
                    t.KillTween(false);
                    continue;
                }
                t.Step(t.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
            }
        }
    }
}
