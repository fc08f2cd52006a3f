/*
 * Per-motor status row: shows a check or an X depending on whether the motor has an offset, shows
 * the reset button only when it does, and keeps the button interactable only while the motor is
 * connected. Clicking sends the event that opens the calibration menu, and reset asks for
 * confirmation through a modal first. Configure registers the row for events so its icons refresh
 * when the calibration menu hides.
 */
using UnityEngine;
using JalveVio.Core.UI;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;

public class BoltHardwareStatusCalibrationButton : MonoBehaviour, IEventResponder
{
	private Motor motor;

	[SerializeField]
	private GameObject calibratedCheck;
	[SerializeField]
	private GameObject calibratedX;
	[SerializeField]
	private GameObject resetButton;
	[SerializeField]
	private JalveVioButton thisButton;

    public void Configure(Motor motor)
	{
		this.motor = motor;

		bool hasCalibration = motor.boltCalibrationOffset.HasValue;

		calibratedCheck.SetActive(hasCalibration);
		calibratedX.SetActive(!hasCalibration);

		resetButton.SetActive(hasCalibration);

		thisButton.desiredInteractableState = motor.LiveAndFullyConnected();

		// Registered only after motor is set, because HandleEvent reads motor.
		EventsManager.Instance.RegisterResponder(this);
	}

	private void OnDestroy()
	{
		if(EventsManager.Instance != null)
		{
			EventsManager.Instance.RegisterResponder(this, false);
		}
	}

	private void Update()
	{
		if(motor == null)
		{
			return;
		}

		// Polled every frame because the connection can drop at any time.
		thisButton.desiredInteractableState = motor.LiveAndFullyConnected();
	}
	
	public void HandleClick()
	{
		EventsManager.Instance.SendEvent(new UIEvent_ShowBoltCalibration(motor));
	}

	public void HandleReset()
	{
		// The callback handed to the modal clears the offset and then refreshes all three
		// indicators.
		GenericModalData data = new GenericModalData("Reset Calibration?", "Do you want to reset the calibration back to default settings on this servo?", () => 
		{
			motor.ResetBoltCalibration();
			bool hasCalibration = motor.boltCalibrationOffset.HasValue;
			calibratedCheck.SetActive(hasCalibration);
			calibratedX.SetActive(!hasCalibration);
			resetButton.SetActive(hasCalibration);
		});

		EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(data));
	}

	public void HandleEvent(BaseEvent baseEvent)
	{
		if(baseEvent is UIEvent_HideBoltCalibration)
		{
			// Done or Cancel in the calibration menu may have changed whether an offset exists, so
			// the icons are re-read when it hides.
			bool hasCalibration = motor.boltCalibrationOffset.HasValue;
			calibratedCheck.SetActive(hasCalibration);
			calibratedX.SetActive(!hasCalibration);
		}
	}
}
