/*
 * Lets the user choose whether a reference media item is shown in 3D or flat in the project,
 * through a two-option dropdown whose index is cast to ReferenceMedia.DisplayType. A change sends
 * a display-type event and registers an undo state holding the old and new types. Undo-stack
 * changes other than additions that involve that state type set the dropdown back to the media's
 * current type without re-firing the handler.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class ReferenceMediaDisplayTypeCell : BaseMenu
{
    public TMP_Dropdown displayTypeDropdown;
    public ReferenceMedia referenceMedia;
    protected override void Awake()
    {
        base.Awake();
        EventsManager.Instance.RegisterResponder(this, true);
    }

    /// <summary>
    /// Configures the Menu prior to showing it.
    /// </summary>
    public void Configure(ReferenceMedia referenceMedia)
    {
        this.referenceMedia = referenceMedia;
        UpdateDropdown();
        displayTypeDropdown.SetValueWithoutNotify((int)referenceMedia.displayType);
    }

    private void UpdateDropdown()
    {
        displayTypeDropdown.ClearOptions();
        // The option order must match the DisplayType values, because indices are cast straight to
        // the enum.
        displayTypeDropdown.AddOptions(new List<string>() { "3D in Project", "Flat in Project" });
    }

    public void HandleDropdown(int value)
    {
        // The previous type is read before assignment so that the undo state holds both types.
        var prevType = referenceMedia.displayType;
        referenceMedia.displayType = (ReferenceMedia.DisplayType)value;

        EventsManager.Instance.SendEvent(new UIEvent_ReferenceMediaDisplayTypeChanged(referenceMedia));
        StudioUndo.Instance.RegisterCommandState(new ReferenceMediaDisplayTypeCommandState(referenceMedia, prevType, referenceMedia.displayType));
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_UndoStackChanged undoStackEvent
            && StudioUndo.CommandStateIsOrContainsType<ReferenceMediaDisplayTypeCommandState>(undoStackEvent.commandState)
            && undoStackEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
        {
            displayTypeDropdown.SetValueWithoutNotify((int)referenceMedia.displayType);
        }
    }
}
