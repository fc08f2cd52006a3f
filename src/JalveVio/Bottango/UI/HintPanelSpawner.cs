using DG.Tweening;
using TMPro;
using JalveVio.Core;
using JalveVio.Core.Events;
using UnityEngine;


namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Adds or removes the hint panel from the tabbed layout, reporting its height so the tab
    /// contents can make room.
    /// </summary>
    public class HintPanelSpawner : JalveVio.Core.UI.BaseMenuSpawner
    {
        private bool shouldHideOnTabContents;

        public override void HandleEvent(BaseEvent baseEvent)
        {
            switch (baseEvent)
            {
                case UIEvent_EndHint:
                case UIEvent_ClearForFileOpening:
                    // Only a shown panel reports despawn, so repeated end events do not shrink the
                    // layout twice.
                    if (IsShown)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_TabContentFillDeSpawned(this));
                        shouldHideOnTabContents = true;
                    }
                    break;
            }

            if(baseEvent is UIEvent_ShowHint siEvent)
            {
                // Spawn is reported when the panel first appears, or again when the last hint's end
                // has left it to the closing drawer; later hints reuse the space already reserved.
                if (!IsShown || shouldHideOnTabContents)
                {
                    Show(true);
                    shouldHideOnTabContents = false;
                    EventsManager.Instance.SendEvent(new UIEvent_TabContentFillSpawned(this, ((RectTransform)transform).rect.height));
                }
            }

            base.HandleEvent(baseEvent);
        }

    }
}
