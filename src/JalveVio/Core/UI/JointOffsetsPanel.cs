/*
 * Edits the minimum, maximum and home offsets of the selected articulation joint, using three
 * gizmos of which one is selected at a time. UpdateSelectedJoint rebinds the gizmos to the current
 * selection and forces Home to be selected. SetGizmoActive swaps the selected gizmo, jogs the
 * joint's driver to the matching target and broadcasts the choice. Event handling keeps a
 * home-conflict subpanel and the content's vertical position in step with whether the joint has a
 * motor link, and whether that link has a home conflict. When the panel hides, the joint is jogged
 * back to its home target unless a file clear is under way or the studio is in Animate mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using DG.Tweening;

namespace JalveVio.Core.UI
{
    public class JointOffsetsPanel : BaseMenu
    {
        [SerializeField]
        private JointOffsetsPanelGizmo minGizmo = default;
        [SerializeField]
        private JointOffsetsPanelGizmo maxGizmo = default;
        [SerializeField]
        private JointOffsetsPanelGizmo homeGizmo = default;

        [SerializeField]
        private JointHomeConflictPanel conflictPanel = default;

        [SerializeField]
        private float contentPosHasMotor = 0;
        [SerializeField]
        private float contentPosNoMotor = 0;
        [SerializeField]
        private RectTransform contentRect = default;

        [SerializeField]
        private Color studioColor = Color.black;
        [SerializeField]
        private Color boltColor = Color.black;
        [SerializeField] 
        private Image bgImage = default;

        [SerializeField]
        private GameObject disabledOverlay = default;
        [SerializeField]
        private CanvasGroup inputBlock = default;

        private ArticulationJoint joint;
        /// <summary>
        /// Starts as Home, so the first forced SetGizmoActive deactivates the home gizmo before it
        /// activates it again.
        /// </summary>
        private ArticulationJoint.OffsetType selectedOffset = ArticulationJoint.OffsetType.Home;

        /// <summary>
        /// False until the first SetGizmoActive that builds jog targets; that first call sends no
        /// jog, and every later call does.
        /// </summary>
        bool initialJogSkipped = false;
        
        /// <summary>
        /// Set by the file-clear event and not reset in this class; while it is true, Hide skips
        /// its homing jog.
        /// </summary>
        bool fileClearInProgress = false;

        public override void Configure()
        {
            UpdateSelectedJoint();
            bgImage.color = ProjectDefaults.Instance.BoltProject ? boltColor : studioColor;
            // Studio projects get an interactable input; bolt projects get the bolt background and
            // the disabled overlay instead.
            inputBlock.interactable = ProjectDefaults.Instance.StudioProject;
            disabledOverlay.SetActive(ProjectDefaults.Instance.BoltProject);
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            if (baseEvent is UIEvent_ClearForFileOpening)
            {
                fileClearInProgress = true;
                // Returning here stops any further handling of the clear event.
                return;
            }
            else if(baseEvent is UIEvent_JointOffsetsChanged
                || baseEvent is UIEvent_JointMotorLinkChanged
                || baseEvent is UIEvent_JointMotorLinkDeleted
                || baseEvent is UIEvent_MotorSignalChanged)
            {
                // Rechecked on every offset, link or signal change, since any of these can create
                // or remove a home conflict.
                if(joint.motorLink != null && joint.motorLink.HasHomeConflict())
                {
                    if (!conflictPanel.Transition.IsShown())
                    {
                        conflictPanel.Transition.Show();
                        conflictPanel.Configure();
                    }
                }
                else if(conflictPanel.Transition.IsShown())
                {
                    conflictPanel.Transition.Hide();
                }
                

                float contentPos = joint.motorLink != null ? contentPosHasMotor : contentPosNoMotor;
                // The 0.25 s tween starts only when the content is not already at the target
                // height, so repeated events don't restart it.
                if (!Mathf.Approximately(contentRect.anchoredPosition.y, contentPos))
                {
                    contentRect.DOAnchorPosY(contentPos, 0.25f).SetEase(Ease.OutQuad);
                }
            }
            else if (baseEvent is UIEvent_MotorLinkConflictResolutionStrategyChanged && selectedOffset == ArticulationJoint.OffsetType.Home)
            {
                // With Home selected, the joint is jogged to its home target again so that the
                // position reflects the new strategy.
                Jogger.SendJog(new List<IAnimatableDriverTarget> { joint.GetAnimatableDriver().GetHomeTarget() });       
            }
        }

        public override void Hide(bool animated, System.Action onComplete)
        {
            base.Hide(animated, onComplete);
            // The homing jog runs after the base hide, and is skipped during a file clear and in
            // Animate mode.
            if (!fileClearInProgress && EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Animate)
            {
                Jogger.SendJog(new List<IAnimatableDriverTarget> { joint.GetAnimatableDriver().GetHomeTarget() });
            }
                
        }

        public void UpdateSelectedJoint()
        {
            // Clearing unregisters each gizmo as an event responder and drops its focus handler,
            // so the Configure calls below don't stack a second registration.
            minGizmo.Clear();
            maxGizmo.Clear();
            homeGizmo.Clear();

            var unset = joint != null ? joint.GetAnimatableDriver().GetHomeTarget() : null;

            var selected = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
            // If the selection is not a joint, only an error is logged and the joint bound earlier
            // stays in use.
            if (selected != null && selected is ArticulationJoint)
            {
                joint = selected as ArticulationJoint;
            }
            else
            {
                Debug.LogError("Joint offset panel shown when joint not selected");
            }

            minGizmo.Configure(joint, this);
            maxGizmo.Configure(joint, this);
            homeGizmo.Configure(joint, this);

            // Forced, so Home is selected again even when it already was, which resets the gizmo
            // visuals for the new joint.
            SetGizmoActive(ArticulationJoint.OffsetType.Home, null, true);
            EventsManager.Instance.SendEvent(new UIEvent_JointSelectedOffsetChanged(joint, ArticulationJoint.OffsetType.Home));

            if (joint.motorLink != null)
            {
                // The conflict panel stays shown while the conflict exists, and is configured
                // for the newly selected joint.
                if (joint.motorLink.HasHomeConflict())
                {
                    if (!conflictPanel.Transition.IsShown())
                    {
                        conflictPanel.Transition.Show();
                    }
                    conflictPanel.Configure();
                }
                else
                {
                    conflictPanel.Transition.Hide();
                }

                // Unlike HandleEvent, this always starts the tween, even if the content is already
                // in place.
                contentRect.DOAnchorPosY(contentPosHasMotor, 0.25f).SetEase(Ease.OutQuad);
            }
            else
            {
                conflictPanel.Transition.Hide();
                contentRect.DOAnchorPosY(contentPosNoMotor, 0.25f).SetEase(Ease.OutQuad);
            }
        }

        public void SetGizmoActive(ArticulationJoint.OffsetType offset, IAnimatableDriverTarget extraJog = null, bool force = false)
        {
            // Choosing the offset that is already selected does nothing unless force is set.
            if (selectedOffset != offset || force)
            {
                // The gizmo of the old selection is deactivated before the new one is activated.
                switch (selectedOffset)
                {
                    case ArticulationJoint.OffsetType.Home:
                        homeGizmo.SetInactive();
                        break;
                    case ArticulationJoint.OffsetType.Minimum:
                        minGizmo.SetInactive();
                        break;
                    case ArticulationJoint.OffsetType.Maximum:
                        maxGizmo.SetInactive();
                        break;
                }

                List<IAnimatableDriverTarget> jogTargets = new List<IAnimatableDriverTarget>();

                // An optional target from the caller is jogged together with the new offset's own
                // target.
                if (extraJog != null) 
                {
                    jogTargets.Add(extraJog);
                }

                switch (offset)
                {
                    case ArticulationJoint.OffsetType.Home:
                        homeGizmo.SetActive();
                        jogTargets.Add(joint.GetAnimatableDriver().GetHomeTarget());

                        EventsManager.Instance.SendEvent(new UIEvent_JointSelectedOffsetChanged(joint, ArticulationJoint.OffsetType.Home));
                        break;
                    case ArticulationJoint.OffsetType.Minimum:
                        minGizmo.SetActive();
                        // Movement value 0 gives the driver target for the minimum end and 1 gives
                        // the one for the maximum, matching the 0.00 and 1.00 knob labels the
                        // gizmos draw.
                        jogTargets.Add(((ArticulationJointAnimatableDriver)joint.GetAnimatableDriver()).GetJogDriverTargetForMovement(0));

                        EventsManager.Instance.SendEvent(new UIEvent_JointSelectedOffsetChanged(joint, ArticulationJoint.OffsetType.Minimum));
                        break;
                    case ArticulationJoint.OffsetType.Maximum:
                        maxGizmo.SetActive();
                        jogTargets.Add(((ArticulationJointAnimatableDriver)joint.GetAnimatableDriver()).GetJogDriverTargetForMovement(1));

                        EventsManager.Instance.SendEvent(new UIEvent_JointSelectedOffsetChanged(joint, ArticulationJoint.OffsetType.Maximum));
                        break;
                }

                if(jogTargets.Count > 0)
                {
                    // Only the first call on this panel swallows the jog. Example: on a later
                    // click, going from Home to Maximum deactivates the home gizmo, activates the
                    // maximum gizmo and jogs to movement 1.
                    if (!initialJogSkipped)
                    {
                        initialJogSkipped = true;
                    }
                    else
                    {
                        Jogger.SendJog(jogTargets);
                    }
                }

                // Updated last, so the switch above still saw the previous selection.
                selectedOffset = offset;
            }
        }
    }
}
