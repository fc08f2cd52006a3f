/*
 * Holds a media effector's user-set identifier for undo and redo. The constructor keeps the
 * current identifier and the caller assigns newIdentifer. Apply and Revert write one of them back,
 * then switch the effector out of live mode and send a live-changed event, whether or not it was
 * live.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class MediaEffectorIdentifierChangedCommandState : MediaCommandState
{
    public string oldIdentifer;
    public string newIdentifer;

    public MediaEffectorIdentifierChangedCommandState(BotMediaEffector mediaEffector)
    {
        this.mediaEffector = mediaEffector;
        oldIdentifer = mediaEffector.userSetIdentifier;
    }

    public override void Apply() {
        mediaEffector.userSetIdentifier = newIdentifer;
        mediaEffector.SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(mediaEffector, false));
    }

	public override string GetName()
	{
		return "Media Identifier Changed";
	}

	public override void Revert()
	{
        mediaEffector.userSetIdentifier = oldIdentifer;
        mediaEffector.SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(mediaEffector, false));
    }
}
