/*
 * Creating a cell opens a media selection modal backed by CustomModelManager, with an empty list
 * of media paths and no cancel callback. Picking a media path spawns parts for that path and then
 * hides the modal.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class CreateCellCustomModel : CreateCell
{
    public override void DoCreate(bool draggedOut)
    {
        EventsManager.Instance.SendEvent(new UIEvent_ShowMediaSelectModal(
            CustomModelManager.Instance,
            new List<MediaPath>(),
            (MediaPath mediaPath) =>
            {
                CustomModelManager.Instance.SpawnPartsForMediaPath(mediaPath);
                EventsManager.Instance.SendEvent(new UIEvent_HideMediaSelectModal());
            },
            null,
            "Choose a Custom Model",
            "Choose the model to use for a new structure part.",
            "No Imported 3d Models",
            "Import 3d model files into the project in the media tab."));
    }
}
