/*
 * Turns pointer presses and drags over a timeline strip into playtime requests sent through
 * EventsManager. A press and each drag move map the pointer's x into this object's local space,
 * ask timeStampView for a playtime there and send UIEvent_AttemptSetPlaytime; release snaps to a
 * whole frame and sends UIEvent_ScrubDragEnded. Scrub-lock events arriving in HandleEvent pause
 * that mapping and instead record how far the pointer moves, an offset later subtracted from its
 * x. Awake registers with EventsManager so those lock events arrive.
 */
using UnityEngine;
using UnityEngine.EventSystems; 
using JalveVio.Core.Events; 

namespace JalveVio.Bottango
{
    using Articulation;

    namespace UI
    {
        public class TimeStampClickHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IEventResponder
        { 
            [SerializeField] private TimeStampView timeStampView;

            /// <summary>
            /// Set on press and on drag start; release snaps and sends the drag-ended event only
            /// while this is true, then clears it.
            /// </summary>
            private bool dragInProgress = false;
            /// <summary>
            /// Changed only by HandleEvent.
            /// </summary>
            private bool scrubLockInProgress = false;
            private float scrubLockStartMousePos;
            /// <summary>
            /// Screen-space x distance the pointer moved while locked; reset to zero on release.
            /// </summary>
            private float scrubLockMouseOffset = 0;


            public void Awake()
            {
                EventsManager.Instance.RegisterResponder(this);
            }

            public void OnDestroy()
            {
                // Skips unregistering when no EventsManager instance is left during teardown.
                if(EventsManager.Instance != null)
                {
                    EventsManager.Instance.RegisterResponder(this, false);
                }
            }

            /// <summary>
            /// These overloads cast with as, so a non-pointer event reaches the typed handler as
            /// null.
            /// </summary>
            public void OnBeginDrag(BaseEventData baseEventData)
            {
                OnBeginDrag(baseEventData as PointerEventData);
            }
            public void OnDrag(BaseEventData baseEventData)
            {
                OnDrag(baseEventData as PointerEventData);
            }
            public void OnEndDrag(BaseEventData baseEventData)
            {
                OnEndDrag(baseEventData as PointerEventData);
            }
            public void OnPointerDown(BaseEventData baseEventData)
            {
                OnPointerDown(baseEventData as PointerEventData);
            }
            public void OnPointerUp(BaseEventData baseEventData)
            {
                OnPointerUp(baseEventData as PointerEventData);
            }

            public void OnBeginDrag(PointerEventData eventData)
            {
                dragInProgress = true;
            }

            public void OnDrag(PointerEventData eventData)
            {
                ScrubToPlaytime(eventData);
            }

            public void OnEndDrag(PointerEventData eventData)
            {
                
            }

            /// <summary>
            /// Records the start x before scrubbing so a lock during this press measures from here;
            /// setting dragInProgress means a click with no drag still snaps on release.
            /// </summary>
            public void OnPointerDown(PointerEventData eventData)
            {
                scrubLockStartMousePos = eventData.position.x;
                ScrubToPlaytime(eventData);
                dragInProgress = true;
            }

            public void OnPointerUp(PointerEventData eventData)
            {
                if (dragInProgress)
                {
                    GoToNearestFrame(eventData);
                    EventsManager.Instance.SendEvent(new UIEvent_ScrubDragEnded());
                }
                dragInProgress = false;
                scrubLockMouseOffset = 0;
            }

            void ScrubToPlaytime(PointerEventData eventData)
            {
                if (!scrubLockInProgress)
                {
                    Vector2 localPoint = Vector2.zero;
                    var position = eventData.position;
                    position.x += scrubLockMouseOffset * -1;
                    // A null camera is what Unity expects for a screen-space overlay canvas.
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, position, null, out localPoint);

                    var healthStamp = timeStampView.GetPlaytimeFromRectTransformPosition(localPoint.x);

                    EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(healthStamp, true, true));
                }
                else
                {
                    // Example: press at x 100, lock, move to 160 gives offset 60; once unlocked, a
                    // pointer at 170 maps as if at 110.
                    scrubLockMouseOffset = eventData.position.x - scrubLockStartMousePos;
                }
            }

            /// <summary>
            /// Uses the same offset-corrected mapping, but asks for a frame index and converts it
            /// to milliseconds at the selected clip's FPS, so release lands on a frame boundary
            /// even while locked.
            /// </summary>
            void GoToNearestFrame(PointerEventData eventData)
            {
                Vector2 localPoint = Vector2.zero;
                var position = eventData.position;
                position.x += scrubLockMouseOffset * -1;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, position, null, out localPoint);

                var frame = timeStampView.GetFrameFromRectTransformPosition(localPoint.x);

                EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(AnimationTimeUtils.FrameToMS(frame, AnimationManager.Instance.selectedAnimationClip.FPS), true, true));
            }

            /// <summary>
            /// Only the two lock event types change state; any other event is ignored.
            /// </summary>
            public void HandleEvent(BaseEvent baseEvent)
            {
                if (baseEvent is UIEvent_ScrubLock)
                {
                    scrubLockInProgress = true;
                }
                else if (baseEvent is UIEvent_ScrubLockEnded)
                {
                    scrubLockInProgress = false;
                }
            }
        }
    }
}
