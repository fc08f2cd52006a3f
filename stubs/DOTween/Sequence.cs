// Stand-in for DOTween: a sequence of tweens placed on one timeline and played as a single tween.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private sealed class Entry
        {
            public float start;
            public Tween tween;
        }

        private readonly List<Entry> entries = new List<Entry>();
        private float lastAppendStart;
        private float lastPosition = -1f;
        private int lastLoopIndex;

        internal Sequence()
        {
            easeType = Ease.Linear;
            TweenManager.Add(this);
        }

        internal Sequence AddTween(float at, Tween t)
        {
            // Only null and the sequence itself are turned away here, whereas DOTween also refuses
            // a tween that is already nested in a sequence; here such a tween is simply moved into
            // this one.
            if (t == null || t == this) return this;
            TweenManager.Remove(t);
            t.parentSequence = this;
            t.playing = true;
            entries.Add(new Entry { start = at, tween = t });
            lastAppendStart = at;
            duration = Math.Max(duration, at + t.delay + t.FullDuration);
            return this;
        }

        internal Sequence AppendTween(Tween t) => AddTween(duration, t);

        internal Sequence Prepend(float interval)
        {
            foreach (Entry e in entries) e.start += interval;
            lastAppendStart += interval;
            duration += interval;
            return this;
        }

        internal Sequence AppendTime(float interval)
        {
            duration += interval;
            return this;
        }

        internal override void ApplyAt(float loopPosition, int loopIndex)
        {
            if (loopIndex != lastLoopIndex && loopType != LoopType.Yoyo)
            {
                // A new loop restarts the timeline: children go back to their starts first.
                RenderChildren(0f, true);
                lastPosition = -1f;
            }
            lastLoopIndex = loopIndex;
            float p = duration > 0f ? EaseValue(loopPosition / duration) * duration : loopPosition;
            bool forward = p >= lastPosition;
            lastPosition = p;
            RenderChildren(p, !forward);
        }

        private void RenderChildren(float p, bool reverse)
        {
            for (int n = 0; n < entries.Count; n++)
            {
                Entry e = entries[reverse ? entries.Count - 1 - n : n];
                Tween t = e.tween;
                if (t == null || !t.active) continue;
                float local = p - e.start - t.delay;
                if (local < 0f)
                {
                    if (t.started && t.elapsed > 0f) t.MoveTo(0f, false);
                    continue;
                }
                local = Math.Min(local, t.FullDuration);
                if (!t.started || t.elapsed != local) t.MoveTo(local, false);
            }
        }

        internal void KillChildren()
        {
            foreach (Entry e in entries)
            {
                if (e.tween != null) e.tween.active = false;
            }
        }
    }
}
