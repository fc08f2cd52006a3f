/*
 * Mirrors the driver target's on flag onto the prefab's on/off indicator.
 */
using UnityEngine;

public class OnOffEventCasterView : EventCasterView
{
    public override void UpdateView(IAnimatableDriverTarget driverTarget) {
        casterView.SetOnOff((driverTarget as OnOffDriverTarget).on);
    }
}
