/*
 * Pushes a movement target's value onto the caster prefab's slider and ignores any other target
 * type.
 */
using UnityEngine;

public class CurvedEventCasterView : EventCasterView
{
    public override void UpdateView(IAnimatableDriverTarget driverTarget) {
        if (driverTarget is MovementDriverTarget) {
            casterView.SetSliderMovement((driverTarget as MovementDriverTarget).targetMovement);
        }
    }
}
