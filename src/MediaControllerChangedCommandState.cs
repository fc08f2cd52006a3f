/*
 * Records a media effector's move from one serial controller to another. The constructor reads the
 * current controller as the old driver. Apply and Revert register the effector with the new or the
 * old one, and live state is not touched.
 */
using CalveVan;
using UnityEngine;

public class MediaControllerChangedCommandState : MediaCommandState
{
    public SerialController oldDriver;
    public SerialController newDriver;

    public MediaControllerChangedCommandState(BotMediaEffector mediaEffector, SerialController newDriver)
    {
        this.mediaEffector = mediaEffector;
        this.oldDriver = mediaEffector.serialController;
        this.newDriver = newDriver;
    }

    public override void Apply() {
        mediaEffector.RegisterWithSerialController(newDriver);
    }

	public override string GetName()
	{
		return "Media Controller Changed";
	}

	public override void Revert()
	{
        mediaEffector.RegisterWithSerialController(oldDriver);
    }
}
