using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

/// <summary>
/// Shows the media menu in media mode and hides it in the other modes, then passes each event to
/// the base handler.
/// </summary>
public class MediaMenuSpawner : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_SetModeMedia _:
                Show(true);
                break;
            case UIEvent_SetModeConfigure _:
            case UIEvent_SetModeAnimate _:
            case UIEvent_SetModeHardware _:
            case UIEvent_SetModeModelSolo _:
                Hide(true);
                break;
        }

        base.HandleEvent(baseEvent);
    }
}
