using UnityEngine;

/// <summary>
/// Scene view of a servo, shown with the servo model.
/// </summary>
public class ServoView : MotorView
{
    protected override GameObject GetModelPrefab()
    {
        return partSerializationDepot.servoModelPrefab;
    }
}
