/*
 * Toggles the log overlay with the tilde or backquote key, checked every frame, and also shows or
 * hides it on overlay events.
 */
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;

public class MenuSpawner_LogOverlay : BaseMenuSpawner
{

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tilde) || Input.GetKeyDown(KeyCode.BackQuote))
        {
            // A null clone means the overlay isn't open, so the key press opens it; otherwise it
            // closes it.
            if(clone == null)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }
    }
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ShowLogOverlay)
        {
            Show();
        }
        else if (baseEvent is UIEvent_HideLogOverlay)
        {
            Hide();
        }
    }
}
