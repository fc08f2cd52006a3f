/*
 * Overlay menu that wraps a hardware log menu: configuring the overlay configures the log menu,
 * and Close sends the hide-overlay event.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using UnityEngine;

public class Menu_LogOverlay : BaseMenu
{
    [SerializeField]private HardwareLogMenu logMenu;

    public override void Configure()
    {
        base.Configure();
        logMenu.Configure();
    }

    public void Close()
    {        
        EventsManager.Instance.SendEvent(new UIEvent_HideLogOverlay());
    }
}
