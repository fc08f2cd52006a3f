using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the hint to show.
    /// </summary>
    public class UIEvent_ShowHint : BaseEvent
    {
        public HintData hintData { get; }

        public UIEvent_ShowHint(HintData hintData)
        {
            this.hintData = hintData;
        }
    }
}
