/*
 * First calibration step: moves the motor to a start position, and on Wiggle runs min, then max,
 * then start by chaining jog completions before telling the menu the step is done. Each position
 * is a stored raw signal shifted by the offset captured in Configure and converted to the motor's
 * normalized range.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;

public class BoltCalibrationStep_Wiggle : MonoBehaviour
{
	private const float MOVEMENT_RANGE = .1f;

	private Motor motor;
	private BoltCalibrationMenu menu;
	private BoltCalibrationData_Motor motorData;

	[SerializeField]
	private TextMeshProUGUI instructionText;

	/// <summary>
	/// Captured once in Configure; offset changes made later in the main step are not seen here
	/// until Configure runs again.
	/// </summary>
	int offset = 0;
  
    public void Configure(Motor motor, BoltCalibrationMenu menu, BoltCalibrationData_Motor motorData)
	{
		this.motor = motor;
		this.menu = menu;
		this.motorData = motorData;

		offset = motor.boltCalibrationOffset ?? 0;
		instructionText.text = motorData.wiggleStepText;
	}

	public void SetActive(bool active)
	{
		gameObject.SetActive(active);

		// SetActive jogs to the start position whether the step is being shown or hidden.
		float normalizedMovementTargetStart = Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motorData.wiggleSignalStart + offset);
		List<IAnimatableDriverTarget> moveDriversTarget = new List<IAnimatableDriverTarget>() { new MovementDriverTarget(motor.GetAnimatableDriver(), normalizedMovementTargetStart) };
		Jogger.SendJog(moveDriversTarget);
	}

	public void Wiggle()
	{
		float normalizedMovementTargetStart = Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motorData.wiggleSignalStart + offset);
		float normalizedMovementTargetMin = Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motorData.wiggleSignalMin + offset);
		float normalizedMovementTargetMax = Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motorData.wiggleSignalMax + offset);
		
		IAnimatableDriverTarget moveDriversTargetStart = new MovementDriverTarget(motor.GetAnimatableDriver(), normalizedMovementTargetStart);
		IAnimatableDriverTarget moveDriversTargetMin = new MovementDriverTarget(motor.GetAnimatableDriver(), normalizedMovementTargetMin);
		IAnimatableDriverTarget moveDriversTargetMax = new MovementDriverTarget(motor.GetAnimatableDriver(), normalizedMovementTargetMax);
		
		Jogger.JogParams jogParamsMin = new Jogger.JogParams(new List<IAnimatableDriverTarget>() { moveDriversTargetMin });
		Jogger.JogParams jogParamsMax = new Jogger.JogParams(new List<IAnimatableDriverTarget>() { moveDriversTargetMax });
		Jogger.JogParams jogParamsStart = new Jogger.JogParams(new List<IAnimatableDriverTarget>() { moveDriversTargetStart });

		// Each completion starts the next jog, so the order is min, max, start. The completed flag
		// is ignored, so the chain continues whatever its value.
		jogParamsMin.onComplete = (completed) =>
		{
			Jogger.SendJog(jogParamsMax);
		};

		jogParamsMax.onComplete = (completed) =>
		{
			Jogger.SendJog(jogParamsStart);
		};

		jogParamsStart.onComplete = (completed) =>
		{
			// Only the end of the full sequence enables Next; wiggling again just enables it
			// again.
			menu.MarkStepDone();
		};
	
		// Only the first jog is sent here; the rest follow through the callbacks.
		Jogger.SendJog(jogParamsMin);
	}
}
