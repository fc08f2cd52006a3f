/*
 * Keeps the single child-lock toggle's look in step with ToolsManager's childLockActive flag, at
 * start, on clicks and on child-lock-changed events.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class ToolsChildLockGroup : ToolGroup
{
    public ToolGroupToggle childLockToggle;

    private void Start()
    {
        // Adds the toggle to the group's list before setting any toggle active.
        this.toggles.Add(childLockToggle);
        if (ToolsManager.Instance.childLockActive)
        {
            SetToggleActive(childLockToggle);
        }
        else
        {
            SetToggleActive(null);
        }
    }


    /// <summary>
    /// The base click handling runs first; a click on the child-lock toggle flips the flag, and
    /// then the highlight is re-derived from the flag, so after any click the shown state follows
    /// the flag.
    /// </summary>
    public override void HandleToggleClick(ToolGroupToggle toggle)
    {
        base.HandleToggleClick(toggle);

        if (toggle == childLockToggle)
        {
            ToolsManager.Instance.SetChildLock(!ToolsManager.Instance.childLockActive);
        }

        if (ToolsManager.Instance.childLockActive)
        {
            SetToggleActive(childLockToggle);
        }
        else
        {
            SetToggleActive(null);
        }
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        if(baseEvent is UIEvent_ChildLockChanged childLockChanged)
        {
            if (childLockChanged.enabled)
            {
                SetToggleActive(childLockToggle);
            }
            else
            {
                SetToggleActive(null);
            }
        }
    }
}
