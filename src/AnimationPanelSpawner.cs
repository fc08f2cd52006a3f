using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

/// <summary>
/// Shows the animation timeline panel in animate mode and hides it in the other modes, then passes
/// each event to the base handler.
/// </summary>
public class AnimationPanelSpawner : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_SetModeAnimate _:
                Show(true);
                break;
            case UIEvent_SetModeConfigure _:
            case UIEvent_SetModeMedia _:
            case UIEvent_SetModeHardware _:
            case UIEvent_SetModeModelSolo _:
                Hide(true);
                break;
        }

        base.HandleEvent(baseEvent);
    }
}
