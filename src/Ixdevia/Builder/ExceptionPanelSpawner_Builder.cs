/*
 * Opens an error panel when an exception or error is logged. It hooks Unity's static log callback
 * in Awake and removes the hook in OnDestroy, then fills the spawned panel with the message and
 * stack trace. Afterwards it announces the panel through EventsManager when an instance exists.
 */
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.CoreAnimation;
using DG.Tweening;
using JalveVio.Ixdevia.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;

namespace Ixdevia.Builder
{
    public class ExceptionPanelSpawner_Builder : BaseMenuSpawnerBuilder
    {
        public bool editorSupress = false;
        public bool editorTest = false;

        bool supress = false;

        protected override void Awake()
        {
            base.Awake();
            Application.logMessageReceived += OnLog;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Application.logMessageReceived -= OnLog;
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                if (supress)
                {
                    return;
                }
                // Only the first error opens and fills the panel; errors logged while the panel is
                // already shown are dropped rather than replacing its text.
                if (!IsShown)
                {
                    Show(true);

                    ((clone as ExceptionPanel_Builder)).Configure(condition, stackTrace);
                    if (EventsManager.Instance != null)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_ExceptionShown());
                    }
                }
            }
        }
    }
}
