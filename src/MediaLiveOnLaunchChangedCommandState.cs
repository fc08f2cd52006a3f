/*
 * Records a media effector's live-on-launch flag, with both values passed to the constructor.
 * Apply and Revert only set the flag and leave the effector's current live state alone.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class MediaLiveOnLaunchChangedCommandState : MediaCommandState
{
    public bool oldState;
    public bool newState;

    public MediaLiveOnLaunchChangedCommandState(BotMediaEffector mediaEffector, bool oldState, bool newState) {
        this.oldState = oldState;
        this.newState = newState;
        this.mediaEffector = mediaEffector;
    }

    public override void Apply()
	{
        mediaEffector.liveOnLaunch = newState;
    }

	public override string GetName()
	{
		return "Media Live On Launch Changed";
	}

	public override void Revert()
	{
        mediaEffector.liveOnLaunch = oldState;
    }
}
