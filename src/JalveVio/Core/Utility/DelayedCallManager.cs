using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalveVio.Core.Utility
{
    /// <summary>
    /// Runs actions on a later frame: after a delay in seconds, or on the next frame. Due calls run
    /// from Update in the order they were made; a cancelled call never runs.
    /// </summary>
    public class DelayedCallManager : MonoBehaviour
    {
        public class Call
        {
            public readonly Action action;
            public readonly float dueTime;
            public readonly int dueFrame;
            public bool Cancelled { get; internal set; }

            public Call(Action action, float dueTime, int dueFrame)
            {
                this.action = action;
                this.dueTime = dueTime;
                this.dueFrame = dueFrame;
            }
        }

        private static DelayedCallManager _instance;
        /// <summary>
        /// The scene's manager, or a new one on its own GameObject when the scene has none.
        /// </summary>
        public static DelayedCallManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<DelayedCallManager>();
                    if (_instance == null)
                    {
                        _instance = new GameObject("DelayedCallManager").AddComponent<DelayedCallManager>();
                    }
                }
                return _instance;
            }
        }

        private readonly List<Call> pending = new List<Call>();

        /// <summary>
        /// Never runs in the frame it was made, even with a delay of 0.
        /// </summary>
        public Call DelayedCall(float delay, Action action)
        {
            Call call = new Call(action, Time.time + delay, Time.frameCount + 1);
            pending.Add(call);
            return call;
        }

        public Call NextFrameCall(Action action)
        {
            return DelayedCall(0f, action);
        }

        public void CancelCall(Call call)
        {
            if (call == null)
            {
                return;
            }
            call.Cancelled = true;
            pending.Remove(call);
        }

        private void Update()
        {
            // Calls made by a running call wait for a later frame.
            List<Call> due = pending.FindAll(c => c.dueFrame <= Time.frameCount && c.dueTime <= Time.time);
            foreach (Call call in due)
            {
                pending.Remove(call);
                if (call.Cancelled)
                {
                    continue;
                }
                try
                {
                    call.action?.Invoke();
                }
                catch (Exception e)
                {
                    // One failing call does not stop the others due this frame.
                    Debug.LogException(e);
                }
            }
        }
    }
}
