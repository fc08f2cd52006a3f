using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries whether the closed clip modal created a clip, and that clip.
    /// </summary>
    public class UIEvent_HideEditClipModal : BaseEvent
    {
        public bool isCreateNew { get; }
        public BotAnimationClip createdClip { get; }

        public UIEvent_HideEditClipModal(bool isCreateNew, BotAnimationClip createdClip)
        {
            this.isCreateNew = isCreateNew;
            this.createdClip = createdClip;
        }
    }
}
