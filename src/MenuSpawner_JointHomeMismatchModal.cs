/*
 * Shows the joint home mismatch modal on a conflict-resolution show event and hides it on the
 * matching hide event, after base handling.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;

public class MenuSpawner_JointHomeMismatchModal : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is ShowMotorConflictResolutionModal)
        {
            Show();
        }
        else if (baseEvent is HideMotorConflictResolutionModal)
        {
            Hide();
        }
    }
}
