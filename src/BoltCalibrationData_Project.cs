/*
 * Groups the motor calibration entries for one project. BoltCalibrationMenu loads it from an asset
 * bundle under "Calibration_" plus the project's bolt key.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BoltCalibrationProject", menuName = "Bottango Calibration/New Project", order = 50)]
public class BoltCalibrationData_Project : ScriptableObject 
{
	public List<BoltCalibrationData_Motor> motors = new List<BoltCalibrationData_Motor>();
}
