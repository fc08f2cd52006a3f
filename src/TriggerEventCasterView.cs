/// <summary>
/// Plays the prefab's trigger animation whenever a driver target arrives, whatever its content.
/// </summary>
public class TriggerEventCasterView : EventCasterView
{
    public override void UpdateView(IAnimatableDriverTarget driverTarget) {
        casterView.HandleTriggerOccured();
    }
}
