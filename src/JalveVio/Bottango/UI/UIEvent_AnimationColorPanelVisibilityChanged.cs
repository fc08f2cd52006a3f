using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries whether the animation color panel should be shown.
    /// </summary>
    public class UIEvent_AnimationColorPanelVisibilityChanged : BaseEvent
    {
        public bool show { get; }

        public UIEvent_AnimationColorPanelVisibilityChanged(bool show)
        {
            this.show = show;
        }
    }
}
