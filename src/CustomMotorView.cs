using UnityEngine;

/// <summary>
/// Scene view of a custom motor, shown with the custom motor model.
/// </summary>
public class CustomMotorView : MotorView
{
    protected override GameObject GetModelPrefab()
    {
        return partSerializationDepot.customMotorModelPrefab;
    }
}
