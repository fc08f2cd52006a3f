/*
 * Sizes and gates a bottom configuration panel that appears only for a single selected
 * articulation joint in Configure mode. HandleEvent sets and clears a lock when a target pose
 * begins and ends, which ShouldBeShown honours, and calls UpdateSize for motor link, offset and
 * signal changes. The panel height is one of three serialized values, chosen by whether the joint
 * has a motor link and whether that link reports a home conflict. Show snaps to that height, while
 * UpdateSize tweens to it and broadcasts it. lastTargetSize keeps UpdateSize from tweening again
 * until Hide clears it.
 */
using DG.Tweening;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.UI;

public class JointOffsetsPanelSpawner : JalveVio.Core.UI.BottomConfigurationPanelSpawner
{
    /// <summary>
    /// True while a target pose is being set; ShouldBeShown then returns false.
    /// </summary>
    private bool locked = false;
    [SerializeField] private RectTransform rectTransform = null;
    [SerializeField] private float hasConflictSize = 0f;
    [SerializeField] private float hasMotorSize = 0f;
    [SerializeField] private float noMotorSize = 0f;
    /// <summary>
    /// Height last applied or tweened toward. The value -1 means nothing has been applied since
    /// Hide, so the next UpdateSize tweens and broadcasts unless a configured size is itself -1.
    /// </summary>
    private float lastTargetSize = -1f;

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_EndHint)
        {
            // When a hint ends, visibility is checked again against the current single selection.
            // The `as Part` cast gives null if that selection is not a Part.
            UpdateVisibility(StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() as Part);
        }
        else if (baseEvent is UIEvent_BeginSetTargetPose)
        {
            locked = true;
        }
        else if (baseEvent is UIEvent_EndSetTargetPose)
        {
            locked = false;
        }
        else if (baseEvent is UIEvent_JointMotorLinkChanged || baseEvent is UIEvent_JointMotorLinkDeleted
            || baseEvent is UIEvent_JointOffsetsChanged || baseEvent is UIEvent_MotorSignalChanged)
        {
            UpdateSize();
        }
    }

    public void UpdateSize()
    {
        // Resizes only while shown; Show sets its own starting height without animating.
        if (!IsShown)
            return;

        if (!(StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() is ArticulationJoint selectedJoint))
            return;

        // A home conflict takes priority over the plain motor height, and a joint with no motor
        // link uses the smallest branch.
        if(selectedJoint.motorLink != null)
        {
            if (selectedJoint.motorLink.HasHomeConflict())
            {
                // Tweens only when the target changes, so repeated change events don't restart a
                // running 0.25 s animation or send the size event again.
                if (!Mathf.Approximately(lastTargetSize, hasConflictSize))
                {
                    lastTargetSize = hasConflictSize;
                    // Only the height animates; the width keeps the current sizeDelta.x. The event
                    // carries the target height, not the height partway through the tween.
                    rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, hasConflictSize), 0.25f).SetEase(Ease.OutQuad);
                    EventsManager.Instance.SendEvent(new UIEvent_TabContentSizeChange(lastTargetSize));
                }

            }
            else
            {
                if (!Mathf.Approximately(lastTargetSize, hasMotorSize))
                {
                    lastTargetSize = hasMotorSize;
                    rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, hasMotorSize), 0.25f).SetEase(Ease.OutQuad);
                    EventsManager.Instance.SendEvent(new UIEvent_TabContentSizeChange(lastTargetSize));
                }
            }
        }
        else
        {
            if (!Mathf.Approximately(lastTargetSize, noMotorSize))
            {
                lastTargetSize = noMotorSize;
                rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, noMotorSize), 0.25f).SetEase(Ease.OutQuad);
                EventsManager.Instance.SendEvent(new UIEvent_TabContentSizeChange(lastTargetSize));
            }
        }

    }

    /// <summary>
    /// Refreshes the cloned panel for the newly selected joint, then resizes to match that joint's
    /// motor state.
    /// </summary>
    protected override void UpdateCloneWithNewSelection(Part selectedItem)
    {
        (clone as JalveVio.Core.UI.JointOffsetsPanel).UpdateSelectedJoint();
        UpdateSize();
    }

    protected override bool ShouldBeShown()
    {
        if (locked)
            return false;

        if (StudioSelectionManager.Instance.PartSelectionSet.IndicationInProgress)
            return false;

        // The panel is shown only in Configure mode.
        if (EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Configure)
            return false;

        return StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() is ArticulationJoint;
    }

    public override void Hide(bool animated = true)
    {
        base.Hide(animated);

        // Forgets the last height so that, after the panel is shown again, UpdateSize does not
        // skip a tween by assuming the panel still has that size.
        lastTargetSize = -1f;
    }

    public override void Show(bool animated = true)
    {
        // Snaps the height without animating before base.Show, so the panel appears at its final
        // size. If the single selection is not a joint, the current height is kept.
        if (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() is ArticulationJoint selectedJoint)
        {
            if (selectedJoint.motorLink != null)
            {
                if (selectedJoint.motorLink.HasHomeConflict())
                {
                    rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, hasConflictSize);
                    lastTargetSize = hasConflictSize;
                }
                else
                {
                    rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, hasMotorSize);
                    lastTargetSize = hasMotorSize;
                }
            }
            else
            {
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, noMotorSize);
                lastTargetSize = noMotorSize;
            }
        }

        base.Show(animated);
    }
}
