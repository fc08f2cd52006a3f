/*
 * Holds the media effector's fireIsHigh flag for undo and redo, with both the old and new value
 * passed to the constructor. Apply and Revert set the flag, then switch the effector out of live
 * mode and send a live-changed event even if it was not live. The record belongs to the Media
 * domain.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class MediaEventPinHighLowChangedCommandState : MediaCommandState
{
    public bool oldValue;
    public bool newValue;

    public override void Apply()
    {
        mediaEffector.fireIsHigh = newValue;
        mediaEffector.SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(mediaEffector, false));
    }

    public override void Revert()
    {
        mediaEffector.fireIsHigh = oldValue;
        mediaEffector.SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(mediaEffector, false));
    }

    public override CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Media;
    }

    public override string GetName()
    {
        return "Media Event Fire Is High";
    }

    /// <summary>
    /// True when the flag did not change, for example true before and true after.
    /// </summary>
    public override bool IsEquivilent()
    {
        return (this.oldValue == this.newValue);
    }

    public MediaEventPinHighLowChangedCommandState(BotMediaEffector mediaEffector, bool oldValue, bool newValue)
    {
        this.mediaEffector = mediaEffector;
        this.oldValue = oldValue;
        this.newValue = newValue;
    }
}
