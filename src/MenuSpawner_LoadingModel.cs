/*
 * Shows the loading menu only when a model load takes longer than 0.25 seconds. A begin event
 * caches itself and schedules Show, cancelling any call still pending. An end event cancels the
 * pending call and hides. Show passes the cached event to the menu's Configure and then clears it.
 */
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using JalveVio.Core.Utility;

public class MenuSpawner_LoadingModel : BaseMenuSpawner
{
    private UIEvent_CustomModelLoadBegan cachedEvent = null;
    private DelayedCallManager.Call call = null;

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_CustomModelLoadBegan)
        {
            cachedEvent = baseEvent as UIEvent_CustomModelLoadBegan;
            if(call != null)
            {
                DelayedCallManager.Instance.CancelCall(call);
            }
            call = DelayedCallManager.Instance.DelayedCall(0.25f, () => { Show(); });
        }
        else if (baseEvent is UIEvent_CustomModelLoadEnded)
        {
            if(call != null)
            {
                DelayedCallManager.Instance.CancelCall(call);
            }
            Hide();
        }
    }

    public override void Show(bool animated = true)
    {
        base.Show(animated);
        clone.GetComponent<Menu_LoadingModel>().Configure(cachedEvent);
        cachedEvent = null;
        // Clearing the fired call ensures a later end event has nothing stale to cancel.
        call = null;
    }
}
