using UnityEngine;

/// <summary>
/// Scene view of a stepper motor, shown with the stepper motor model.
/// </summary>
public class StepperView : MotorView
{
    protected override GameObject GetModelPrefab()
    {
        return partSerializationDepot.stepperModelPrefab;
    }
}
