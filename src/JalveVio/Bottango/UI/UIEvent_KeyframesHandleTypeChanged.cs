/*
 * Event object that hands listeners the keyframes whose handle type changed; it only stores that
 * list.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the keyframes whose handle type changed.
    /// </summary>
    public class UIEvent_KeyframesHandleTypeChanged : BaseEvent
    {
        public List<MovementKeyframe> keyframes { get; }

        public UIEvent_KeyframesHandleTypeChanged(List<MovementKeyframe> keyframes)
        {
            // Keeps the caller's list itself, not a copy, and does not check for null.
            this.keyframes = keyframes;
        }
    }
}
