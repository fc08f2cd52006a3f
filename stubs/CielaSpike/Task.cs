// Stand-in for Thread Ninja: runs a coroutine on a background thread; yielding Ninja.JumpToUnity moves it to the main thread (one step per frame) and Ninja.JumpBack moves it back.
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace CielaSpike
{
    public enum TaskState
    {
        Init,
        Running,
        Done,
        Cancelled,
        Error
    }

    public static class Ninja
    {
        public static readonly object JumpToUnity = new object();
        public static readonly object JumpBack = new object();
    }

    public class Task
    {
        private readonly IEnumerator routine;
        private volatile TaskState state = TaskState.Init;
        private volatile bool onMainThread;
        private volatile bool cancelRequested;

        internal Task(IEnumerator routine)
        {
            this.routine = routine;
        }

        public TaskState State => state;
        public Exception Exception { get; private set; }

        public void Cancel()
        {
            if (state == TaskState.Init || state == TaskState.Running) cancelRequested = true;
        }

        private bool Finished => state == TaskState.Done || state == TaskState.Cancelled || state == TaskState.Error;

        /// <summary>The main-thread driver, run as a Unity coroutine until the task ends.</summary>
        internal IEnumerator Drive()
        {
            state = TaskState.Running;
            StartBackground();
            while (!Finished)
            {
                if (onMainThread)
                {
                    object yielded = null;
                    if (Step(out yielded) && yielded == Ninja.JumpBack)
                    {
                        onMainThread = false;
                        StartBackground();
                    }
                    else if (!Finished && yielded != null && yielded != Ninja.JumpToUnity)
                    {
                        yield return yielded;
                        continue;
                    }
                }
                yield return null;
            }
        }

        private void StartBackground()
        {
            Thread thread = new Thread(RunBackground) { IsBackground = true, Name = "Ninja task" };
            thread.Start();
        }

        private void RunBackground()
        {
            while (!Finished)
            {
                if (!Step(out object yielded)) return;
                if (yielded == Ninja.JumpToUnity)
                {
                    onMainThread = true;
                    return;
                }
            }
        }

        /// <summary>Runs the routine to its next yield; false when it ended, failed or was cancelled.</summary>
        private bool Step(out object yielded)
        {
            yielded = null;
            if (cancelRequested)
            {
                state = TaskState.Cancelled;
                return false;
            }
            try
            {
                if (!routine.MoveNext())
                {
                    state = TaskState.Done;
                    return false;
                }
            }
            catch (Exception e)
            {
                Exception = e;
                state = TaskState.Error;
                Debug.LogException(e);
                return false;
            }
            yielded = routine.Current;
            return true;
        }
    }

    public static class ThreadNinjaMonoBehaviourExtensions
    {
        public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out Task task)
        {
            task = new Task(routine);
            return behaviour.StartCoroutine(task.Drive());
        }
    }
}
