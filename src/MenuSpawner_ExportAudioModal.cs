using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

/// <summary>
/// Opens and closes the modal that exports hardware-played audio on its show and hide events.
/// </summary>
public class MenuSpawner_ExportAudioModal : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ShowExportAudioModal)
        {
            Show(true);
        }
        else if (baseEvent is UIEvent_HideExportAudioModal)
        {
            Hide(true);
        }
    }
}
