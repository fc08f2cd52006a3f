/// <summary>
/// Turns the dimensional driver target into a color shown on the caster prefab.
/// </summary>
public class ColorEventCasterView : EventCasterView
{
    public override void UpdateView(IAnimatableDriverTarget driverTarget) {
        casterView.SetColor(ColorDriverTargetUtil.DimensionalTargetToColor(driverTarget as DimensionalMovementDriverTarget));
    }
}
