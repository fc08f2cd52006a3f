// Stand-in for the Unity engine: a running coroutine and the scheduler that resumes coroutines each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Runs coroutines for the frame loop. Each coroutine keeps a stack of enumerators, so a
    /// yielded IEnumerator runs nested inside its parent. After each yield it records what it waits
    /// on: a frame, seconds of game time, the end of the frame, another coroutine or an
    /// AsyncOperation. A shared list holds every running coroutine. The frame loop calls RunPhase
    /// once after Update and once at the end of the frame, and finished or stopped entries are
    /// dropped there.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        private enum WaitKind
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            OtherCoroutine,
            Async
        }

        private static readonly List<Coroutine> running = new List<Coroutine>();

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private WaitKind waitKind;
        private object waitingOn;
        private float resumeTime;
        private int yieldFrame;

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            running.Add(c);
            c.Step();
            return c;
        }

        internal void Stop()
        {
            done = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            StopMatching(owner, c => true);
        }

        internal static void StopMatching(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (!c.done && ReferenceEquals(c.owner, owner) && match(c))
                {
                    c.done = true;
                }
            }
        }

        internal static void Reset()
        {
            foreach (Coroutine c in running)
            {
                c.done = true;
            }
            running.Clear();
        }

        /// <summary>Resumes every coroutine whose wait is over; endOfFrame selects the WaitForEndOfFrame phase.</summary>
        internal static void RunPhase(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (!c.done && c.IsReady(endOfFrame))
                {
                    c.Step();
                }
            }
            running.RemoveAll(c => c.done);
        }

        private bool IsReady(bool endOfFrame)
        {
            if (waitKind == WaitKind.EndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame)
            {
                return false;
            }
            switch (waitKind)
            {
                case WaitKind.Seconds:
                    return Time.time >= resumeTime && Time.frameCount > yieldFrame;
                case WaitKind.OtherCoroutine:
                    return ((Coroutine)waitingOn).done;
                case WaitKind.Async:
                    return ((AsyncOperation)waitingOn).isDone;
                default:
                    return Time.frameCount > yieldFrame;
            }
        }

        private void Step()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    done = true;
                    EngineLoop.ReportException(e);
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        done = true;
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                Wait(current);
                return;
            }
        }

        private void Wait(object instruction)
        {
            yieldFrame = Time.frameCount;
            waitingOn = instruction;
            if (instruction is WaitForSeconds seconds)
            {
                waitKind = WaitKind.Seconds;
                resumeTime = Time.time + seconds.seconds;
            }
            else if (instruction is WaitForEndOfFrame)
            {
                waitKind = WaitKind.EndOfFrame;
            }
            else if (instruction is Coroutine)
            {
                waitKind = WaitKind.OtherCoroutine;
            }
            else if (instruction is AsyncOperation)
            {
                waitKind = WaitKind.Async;
            }
            else
            {
                waitKind = WaitKind.NextFrame;
            }
        }
    }
}
