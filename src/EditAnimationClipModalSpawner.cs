/*
 * Shows the edit clip modal on UIEvent_ShowEditClipModal and configures the shown clone in create
 * or edit mode. Hides it on UIEvent_HideEditClipModal.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class EditAnimationClipModalSpawner : BaseMenuSpawner {

    public override void HandleEvent(BaseEvent baseEvent) {
        base.HandleEvent(baseEvent);

        if(baseEvent is UIEvent_ShowEditClipModal showEditClipModal) {
            Show(true);
            (clone as EditAnimationClipModal).Configure(showEditClipModal.isCreateNew);
        }else if(baseEvent is UIEvent_HideEditClipModal) {
            Hide(true);
        }

    }

}
