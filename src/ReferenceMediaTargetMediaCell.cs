/*
 * Chooses which video a reference media item targets. The dropdown lists "Automatic" at index 0,
 * followed by every Video or PlatformIncompatibleVideo path from MediaManager, so media index i
 * appears at dropdown index i + 1. A selection sets or clears the target media effector and
 * records an undo state with the previous and new effectors. Undo-stack changes other than
 * additions that involve that state rebuild the list.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class ReferenceMediaTargetMediaCell : BaseMenu
{
    public TMP_Dropdown targetMediaDropdown;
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
    }

    private void UpdateDropdown()
    {
        targetMediaDropdown.ClearOptions();

        var allMedia = MediaManager.Instance.GetAllMediaOfType(new List<MediaPath.MediaType> { MediaPath.MediaType.Video, MediaPath.MediaType.PlatformIncompatibleVideo });

        var options = new List<string>() { "Automatic" };
        foreach (var media in allMedia)
        {
            options.Add(media.GetName(false));
        }

        targetMediaDropdown.AddOptions(options);

        // No target, or a target whose path is no longer listed, selects Automatic.
        if(referenceMedia.targetMediaEffector == null)
        {
            targetMediaDropdown.SetValueWithoutNotify(0);
        }
        else if(allMedia.Contains(referenceMedia.targetMediaEffector.mediaPath))
        {
            // For example, a target path at media index 2 selects dropdown index 3.
            targetMediaDropdown.SetValueWithoutNotify(allMedia.IndexOf(referenceMedia.targetMediaEffector.mediaPath) + 1);
        }
        else
        {
            targetMediaDropdown.SetValueWithoutNotify(0);
        }
    }

    public void SetTargetMedia(int dropDownIndex)
    {
        var prevMedia = referenceMedia.targetMediaEffector;

        if (dropDownIndex == 0)
        {
            // Index 0 assigns the field directly, while other indices go through SetMediaEffector.
            referenceMedia.targetMediaEffector = null;
        }
        else
        {
            // The list is fetched again, so the index is resolved against the current media set.
            // An index past its end, such as 5 with four videos, clears the target and resets the
            // dropdown to Automatic.
            var allMedia = MediaManager.Instance.GetAllMediaOfType(new List<MediaPath.MediaType> { MediaPath.MediaType.Video, MediaPath.MediaType.PlatformIncompatibleVideo });

            if (dropDownIndex - 1 < allMedia.Count)
            {
                referenceMedia.SetMediaEffector(MediaManager.Instance.GetMediaEffectorForPath(allMedia[dropDownIndex - 1]));
            }
            else
            {
                referenceMedia.SetMediaEffector(null);
                targetMediaDropdown.SetValueWithoutNotify(0);
            }
        }

        // An undo state is registered on every call, even when the selection did not change.
        StudioUndo.Instance.RegisterCommandState(new ReferenceMediaPrefferedVideoCommandState(referenceMedia, prevMedia, referenceMedia.targetMediaEffector));
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_UndoStackChanged undoStackEvent
            && StudioUndo.CommandStateIsOrContainsType<ReferenceMediaPrefferedVideoCommandState>(undoStackEvent.commandState)
            && undoStackEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
        {
            UpdateDropdown();
        }
    }
}
