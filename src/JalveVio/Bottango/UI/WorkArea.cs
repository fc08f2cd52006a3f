/*
 * Places and sizes a band on the time ruler so it runs from the selected clip's start frame to its
 * end frame, using the record area or the work area depending on a serialized flag. It registers
 * with the EventsManager in Awake and unregisters in OnDestroy. It recomputes its rect when
 * enabled and whenever a play range, record range, zoom, clip selection or duration event arrives.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// A band on the time ruler covering the selected clip's work area (or, when isRecordArea is
    /// set, its record area); it follows range, zoom and clip changes.
    /// </summary>
    public class WorkArea : MonoBehaviour, IEventResponder
    {
        /// <summary>
        /// Maps frames to ruler x positions; while it is unset, UpdatePosition does nothing.
        /// </summary>
        [SerializeField]
        private TimeStampView timeStampView;
        [SerializeField]
        private bool isRecordArea;

        public void Awake()
        {
            EventsManager.Instance.RegisterResponder(this);
        }

        public void OnDestroy()
        {
            // During teardown the manager may already be destroyed, so Instance can be null here.
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public void OnEnable()
        {
            // Sets the first rect when the band becomes active, before any event has arrived.
            UpdatePosition();
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            switch (baseEvent)
            {
                case UIEvent_AnimtionViewPlayRangeChanged _:
                case UIEvent_AnimtionViewRecordRangeChanged _:
                case UIEvent_AnimationTimeFrameZoomChanged _:
                case UIEvent_BotAnimationClipSelected _:
                case UIEvent_AnimationDurationChanged _:
                    UpdatePosition();
                    break;
            }
        }

        /// <summary>
        /// Spans from the start frame's position to the end frame's position on the ruler.
        /// </summary>
        public void UpdatePosition()
        {
            if (timeStampView == null || AnimationManager.Instance == null)
            {
                return;
            }
            BotAnimationClip clip = AnimationManager.Instance.selectedAnimationClip;
            RectTransform rectTransform = transform as RectTransform;
            if (clip == null || rectTransform == null)
            {
                return;
            }

            int startFrame = isRecordArea ? clip.recordAreaStart : clip.workAreaStart;
            int endFrame = isRecordArea ? clip.recordAreaEnd : clip.workAreaEnd;
            float start = timeStampView.GetRectTransformPositionFromFrame(startFrame);
            float end = timeStampView.GetRectTransformPositionFromFrame(endFrame);

            rectTransform.anchoredPosition = new Vector2(start, rectTransform.anchoredPosition.y);
            // The width is clamped at zero. If the end frame maps to x=80 and the start to x=120,
            // the band gets width 0 instead of -40.
            rectTransform.sizeDelta = new Vector2(Mathf.Max(0f, end - start), rectTransform.sizeDelta.y);
        }
    }
}
