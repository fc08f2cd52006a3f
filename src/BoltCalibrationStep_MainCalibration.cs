/*
 * Second calibration step: shows instructions and the current offset, and turns slider deltas into
 * changes to the motor's offset. Each change goes through SetBoltCalibration and the label is read
 * back from the motor, so any limit the motor applies appears in the text. SetActive jogs the
 * motor to the main calibration signal plus the current offset.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;

public class BoltCalibrationStep_MainCalibration : MonoBehaviour
{
	private Motor motor;
	private BoltCalibrationMenu menu;

	[SerializeField]
	private TextMeshProUGUI instructionText;

	[SerializeField]
	private Image instructionImage;

	private BoltCalibrationData_Motor motorData;

	[SerializeField]
	private BoltCalibrationSlider slider;

	[SerializeField]
	private TextMeshProUGUI offsetText;

    public void Configure(Motor motor, BoltCalibrationMenu menu, BoltCalibrationData_Motor motorData)
	{
		this.motor = motor;
		this.menu = menu;
		this.motorData = motorData;
		
		instructionText.text = motorData.mainCalibrationText;
		instructionImage.sprite = motorData.mainCalibrationInstructionSprite;

		// Label format: -5 shows "-5", 7 shows "+ 7" and 0 shows "+ 0"; a magnitude of 100 or more
		// gets " (max)" appended.
		int offset = motor.boltCalibrationOffset ?? 0;
		
		if(offset < 0)
		{
			offsetText.text = offset.ToString();
		}
		else
		{
			offsetText.text = "+ " + offset.ToString();
		}

		if(Mathf.Abs(motor.boltCalibrationOffset ?? 0) >= 100)
		{
			offsetText.text +=  " (max)";
		}

		slider.Configure(OnSliderSignalChanged, motor.GetMaxSignalSliderSpeed());

	}

	private void OnSliderSignalChanged(int delta)
	{
		int inverseMultiplier = motorData.inverseMainCalibration ? -1 : 1;

		// Example: offset 10, delta 3 and inverse set gives 10 + 3 × -1 = 7.
		int newOffset = (motor.boltCalibrationOffset ?? 0) + delta * inverseMultiplier;

		motor.SetBoltCalibration(newOffset);

		// The label is read back from the motor rather than from newOffset, so it shows what the
		// motor actually stored.
		if((motor.boltCalibrationOffset ?? 0) < 0)
		{
			offsetText.text = (motor.boltCalibrationOffset ?? 0).ToString();
		}
		else
		{
			offsetText.text = "+ " + (motor.boltCalibrationOffset ?? 0).ToString();
		}
		if(Mathf.Abs(motor.boltCalibrationOffset ?? 0) >= 100)
		{
			offsetText.text +=  " (max)";
		}
	}

	public void SetActive(bool active)
	{
		gameObject.SetActive(active);

		// Example: min 500, max 2500, signal 1400 plus offset 100 gives 1500, which maps to 0.5.
		// InverseLerp clamps the result to 0..1.
		float normalizedMovementTarget = Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motorData.mainCalibrationSignal + (motor.boltCalibrationOffset ?? 0));

		List<IAnimatableDriverTarget> moveDriversTarget = new List<IAnimatableDriverTarget>() { new MovementDriverTarget(motor.GetAnimatableDriver(), normalizedMovementTarget) };
		Jogger.SendJog(moveDriversTarget);
	}
}
