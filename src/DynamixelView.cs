using UnityEngine;

/// <summary>
/// Scene view of a DYNAMIXEL smart servo, shown with the DYNAMIXEL smart servo model.
/// </summary>
public class DynamixelView : MotorView
{
    protected override GameObject GetModelPrefab()
    {
        return partSerializationDepot.dynamixelModelPrefab;
    }
}
