/*
 * Spawns the calibration menu on a show event and configures it with the event's motor, and hides
 * it on a hide event. Base handling runs first.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using JalveVio.Bottango;

public class MenuSpawner_BoltCalibration : BaseMenuSpawner 
{
	public override void HandleEvent(BaseEvent baseEvent)
	{
		base.HandleEvent(baseEvent);

		UIEvent_ShowBoltCalibration showEvent = baseEvent as UIEvent_ShowBoltCalibration;

		if(showEvent != null)
		{
			Show(true);
			// Show must run before this line because clone is read right after it.
			clone.GetComponent<BoltCalibrationMenu>().Configure(showEvent.motor);
		}
		else if(baseEvent is UIEvent_HideBoltCalibration)
		{
			Hide();
		}
	}
}
