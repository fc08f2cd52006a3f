/*
 * Draws one row of a target pose's tree view: a part's name, its icon, and a 0..1 movement field.
 * Configure takes the animatable from the row's data item and the pose from the owning
 * TargetPoseCell. It seeds the field from the pose's stored target, or from the driver's current
 * target when the pose has none. Values typed into the field jog the part and announce a
 * pose-eligible jog. The field is editable only while a pose is being set, using the cell's flag
 * at configure time and begin/end set-pose events afterwards.
 */
using TMPro;
using UnityEngine.UI;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Bottango;
using static TargetPose;
using JalveVio.Bottango.Articulation;
using System;

public class TargetPoseAnimatableSubcell : TonicTreeViewItemView, IEventResponder
{
    [SerializeField]
    private TextMeshProUGUI nameLabel = null;

    [SerializeField]
    private StudioFloatInputField onedMovementInput = null;

    [SerializeField]
    private TargetPoseCell targetPoseCell = null;

    [SerializeField]
    private Image icon = null;

    [SerializeField]
    private SerializedIconProvider iconProvider = null;

    TargetPose targetPose = null;
    IAnimatable animatable = null;

    protected void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);
    }

    protected void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public override void Configure(TonicTreeViewItem item)
    {
        base.Configure(item);
        animatable = (item.data as TargetPoseAnimatableTreeViewDataItem).animatable;

        targetPose = targetPoseCell.targetPose;

        if (animatable is JalveVio.Bottango.Articulation.Part)
        {
            nameLabel.text = (animatable as JalveVio.Bottango.Articulation.Part).Name;
            iconProvider.SetIcon(icon, animatable as JalveVio.Bottango.Articulation.Part);
        }
        else
        {
            Debug.LogError("Weird pose animatable!");
        }

        IAnimatableDriverTarget target = null;
        // The getter, setter and focus-end lambdas below all capture this variable and share it as
        // the last value shown in the field.
        float lastInputedTextFloat = 0f;

        target = targetPose.GetTargetForAnimatable(animatable);

        if (target == null)
        {
            // When the pose holds no target for this animatable, the driver's live target is used
            // instead.
            target = animatable.GetAnimatableDriver().GetCurrentTarget();
        }

        // Only movement-driven targets get the input wired. Any other kind of target leaves the
        // field unconfigured.
        if (target is MovementDriverTarget)
        {
            if (target != null)
            {
                // The value is rounded to two decimals for display. For example, 0.456 becomes
                // 0.46.
                lastInputedTextFloat = (float)System.Math.Round((target as MovementDriverTarget).targetMovement, 2);
            }

            onedMovementInput.Configure(() => 
            {
                // The getter re-reads the pose on every call. If the pose has no target for this
                // animatable, it returns the last value instead.
                var target = targetPose.GetTargetForAnimatable(animatable);
                if (target != null)
                {
                    lastInputedTextFloat = (float)System.Math.Round((target as MovementDriverTarget).targetMovement, 2);
                }
                return lastInputedTextFloat;

            }, (float newMovement) =>
            {
                // The input is clamped to the 0..1 movement range. For example, 1.3 becomes 1.
                newMovement = Mathf.Clamp(newMovement, 0f, 1f);

                // Re-submitting the value already shown, such as 0.46, sends no jog.
                if (Mathf.Approximately(lastInputedTextFloat, newMovement))
                {
                    return;
                }

                List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>();
                var movementTarget = new MovementDriverTarget(animatable.GetAnimatableDriver(), newMovement);
                targets.Add(movementTarget);
                // The same one-target list that is jogged is also carried by the event, and
                // TargetPoseCell answers that event by re-syncing its rows.
                Jogger.SendJog(targets);
                EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(targets));

                lastInputedTextFloat = (float)System.Math.Round(movementTarget.targetMovement, 2);
            },
            () => { return null; },
            (ICommandState command, float movement) => {  },
            null);

            // When the field loses focus, the cached value is refreshed from whatever the pose now
            // stores.
            onedMovementInput.OnFocusEnd += () =>
            {
                var target = targetPose.GetTargetForAnimatable(animatable);
                if (target != null)
                {
                    lastInputedTextFloat = (float)System.Math.Round((target as MovementDriverTarget).targetMovement, 2);
                }
            };

            // Editability starts from the owning cell's editing flag. HandleEvent then flips it on
            // begin and end events.
            onedMovementInput.inputField.interactable = targetPoseCell.editingInProgress;
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_BeginSetTargetPose beginEvent)
        {
            onedMovementInput.inputField.interactable = true;
        }
        else if(baseEvent is UIEvent_EndSetTargetPose endEvent)
        {
            onedMovementInput.inputField.interactable = false;
        }
    }

    public void HandleDelete()
    {
        // Deletion goes through the owning cell as a one-element list, so the cell records the
        // undo state.
        targetPoseCell.DeleteAnimatable(new List<IAnimatable>() { animatable} );
    }

}
