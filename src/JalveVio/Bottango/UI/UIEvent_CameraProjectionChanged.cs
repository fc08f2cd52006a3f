using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries whether the camera is now orthographic.
    /// </summary>
    public class UIEvent_CameraProjectionChanged : BaseEvent
    {
        public bool orthographic { get; }

        public UIEvent_CameraProjectionChanged(bool orthographic)
        {
            this.orthographic = orthographic;
        }
    }
}
