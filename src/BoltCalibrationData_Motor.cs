/*
 * Describes one motor's calibration: instruction text and raw signal positions for the wiggle
 * step, plus text, target signal and image for the main step. The step classes shift these signals
 * by the motor's offset and map them into the motor's min-max range.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BoltCalibrationMotor", menuName = "Bottango Calibration/New Motor", order = 51)]
public class BoltCalibrationData_Motor : ScriptableObject {
	
	/// <summary>
	/// Matched against Motor.GetSerialIdentifier() to pick this entry for a motor.
	/// </summary>
	public string identifier;
	
	[TextArea]
	public string wiggleStepText;
	public int wiggleSignalStart;
	public int wiggleSignalMin;
	public int wiggleSignalMax;

	[TextArea]
	public string mainCalibrationText;
	public int mainCalibrationSignal;
	public Sprite mainCalibrationInstructionSprite;

	/// <summary>
	/// When true, slider deltas change the offset with the opposite sign.
	/// </summary>
	public bool inverseMainCalibration;
}
