/*
 * Saved calibration offsets keyed by motor serial identifier, together with the bolt key they
 * belong to. Apply pushes each stored offset to the motors whose identifier matches; entries with
 * no matching motor change nothing.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using System.Collections.Generic;

public class SerializedBoltCalibrationPreference
{
    public  string boltKey = string.Empty;
	public Dictionary<string, int> calibration = new Dictionary<string, int>();

    public void Apply()
    {
        foreach(string boltId in calibration.Keys)
        {
            foreach(Motor motor in PartDepot.Instance.GetParts<Motor>())
            {
                // Every motor sharing an identifier receives the same offset.
                if(motor.GetSerialIdentifier() == boltId)
                {
                    motor.SetBoltCalibration(calibration[boltId]);
                }
            }
        }
    }
}
