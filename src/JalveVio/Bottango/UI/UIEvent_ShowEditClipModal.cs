using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries whether the clip modal creates a new clip rather than edits the selected one.
    /// </summary>
    public class UIEvent_ShowEditClipModal : BaseEvent
    {
        public bool isCreateNew { get; }

        public UIEvent_ShowEditClipModal(bool isCreateNew)
        {
            this.isCreateNew = isCreateNew;
        }
    }
}
