/*
 * Records a media effector's hardware pin as a nullable int, so a null pin can be stored and
 * restored just like a number. The caller supplies the starting pin. Apply and Revert write a pin,
 * then always switch the effector off live and send the matching event.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class MediaEventPinChangedCommandState : MediaCommandState
{
    public int? oldPin;
    public int? newPin;

    public override void Apply() {
        mediaEffector.HardwarePin = newPin;
        mediaEffector.SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(mediaEffector, false));
    }

	public override void Revert() {
        mediaEffector.HardwarePin = oldPin;
        mediaEffector.SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(mediaEffector, false));
    }

    /// <summary>
    /// Filed under the Media domain instead of the inherited Configure default.
    /// </summary>
    public override CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Media;
	}

	public override string GetName()
	{
		return "Media Hardware Pin";
	}

	/// <summary>
	/// Nullable comparison: two nulls count as equal, while null against a pin of 5 does not.
	/// </summary>
	public override bool IsEquivilent()
	{
		return (this.oldPin == this.newPin);
    }

	public MediaEventPinChangedCommandState(BotMediaEffector mediaEffector, int? startingPin)
    {
        this.mediaEffector = mediaEffector;
        oldPin = startingPin;
    }
}
