/*
 * Inspector cell showing which motor, if any, drives an articulation joint, with controls to
 * unlink it or pick another. SelectMotor starts an indication over the candidate motors and shows
 * a hint. The pick arrives in OnIndication, which swaps the MotorJointLink, may retarget animation
 * tracks, registers one undoable command and redraws. ClearMotor removes the link with its own
 * undo entry. Draw rebuilds the linked or unlinked view from articulationJoint.motorLink and runs
 * again when link commands are undone or redone.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

namespace JalveVio.Bottango.UI
{
    public class MotorLinkCell : BaseMenu, IEventResponder
    {
        public GameObject initParent;
        public TextMeshProUGUI motorNameLabel;
        public JalveVioButton changeMotorButton;
        public JalveVioButton selectMotorButton;
        public LayoutElement layout;
        /// <summary>
        /// Preferred heights Draw applies for the unlinked and linked views.
        /// </summary>
        public float unlinkedSize;
        public float linkedSize;
        public GameObject linkedParent;
        public GameObject unlinkedParent;
        public Image motorIcon;
        public SerializedIconProvider iconProvider;

        /// <summary>
        /// Set by Configure; Draw and every handler read it.
        /// </summary>
        private ArticulationJoint articulationJoint;

        /// <summary>
        /// Registers with the event system each time the cell is enabled, so HandleEvent receives
        /// undo and indication events.
        /// </summary>
        private void OnEnable()
        {
            EventsManager.Instance.RegisterResponder(this, true);
        }

        public void Configure(ArticulationJoint joint)
        {
            articulationJoint = joint;
            Draw();
        }

        private void Draw()
        {
            if(articulationJoint.motorLink != null)
            {
                linkedParent.gameObject.SetActive(true);
                unlinkedParent.gameObject.SetActive(false);
                // The label shows the name of the linked motor's view object.
                motorNameLabel.text = articulationJoint.motorLink.motor.partView.gameObject.name;
                layout.preferredHeight = linkedSize;
                iconProvider.SetIcon(motorIcon, articulationJoint.motorLink.motor);
            }
            else
            {
                unlinkedParent.gameObject.SetActive(true);
                linkedParent.gameObject.SetActive(false);
                layout.preferredHeight = unlinkedSize;
            }
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);
            // Both buttons stay disabled until OnIndication runs or the hint is cancelled.
            if (baseEvent is UIEvent_BeginIndication)
            {
                changeMotorButton.desiredInteractableState = false;
                selectMotorButton.desiredInteractableState = false;
            }
            else if(baseEvent is UIEvent_UndoStackChanged)
            {
                UIEvent_UndoStackChanged undoEvent = baseEvent as UIEvent_UndoStackChanged;
                // The check also matches commands that contain a link command. Draw runs only on
                // undo or redo, because a new command comes from this cell, which has already
                // redrawn.
                if (StudioUndo.CommandStateIsOrContainsType<MotorJointLinkCreatedCommandState>(undoEvent.commandState) && undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                {
                    Draw();
                }
                if (StudioUndo.CommandStateIsOrContainsType<MotorJointLinkRemovedCommandState>(undoEvent.commandState) && undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                {
                    Draw();
                }
            }
        }

        public void ClearMotor()
        {
            MotorJointLink motorLink = articulationJoint.motorLink;
            if (motorLink != null)
            {
                // The link is removed from joint and motor before the removal is recorded and
                // announced.
                motorLink.DeregisterWithJointAndMotor();

                MotorJointLinkRemovedCommandState removedState = new MotorJointLinkRemovedCommandState(motorLink);
                StudioUndo.Instance.RegisterCommandState(removedState);

                EventsManager.Instance.SendEvent(new UIEvent_JointMotorLinkDeleted(motorLink.motor, motorLink.articulationJoint));

                Draw();
            }
        }

        public void SelectMotor()
        {
            // The current motor is left out of the candidates, so the user can only pick a
            // different motor.
            List<Part> allMotors = PartDepot.Instance.GetPartsOfTypeAsParts<Motor>();
            if(articulationJoint.motorLink != null)
            {
                if (allMotors.Contains(articulationJoint.motorLink.motor))
                    allMotors.Remove(articulationJoint.motorLink.motor);
            }
            StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(SelectionUtil.PartsToSelectables(allMotors), OnIndication, highlight: false);

            // Cancelling the hint ends the indication and re-enables the buttons that the
            // indication event disabled.
            System.Action onCompleteHint = () =>
            {
                StudioSelectionManager.Instance.PartSelectionSet.CancelIndication(sendEvent: true);
                changeMotorButton.desiredInteractableState = true;
                selectMotorButton.desiredInteractableState = true;
            };
            HintData hintData = new HintData("Select a Motor", "Select a motor for this joint.", "Cancel", onCompleteHint);
            EventsManager.Instance.SendEvent(new UIEvent_ShowHint(hintData));
        }

        private void OnIndication(ISelectable selected)
        {
            if(selected is Motor)
            {
                // The old link is kept so the command state can restore it on undo.
                MotorJointLink oldLink = articulationJoint.motorLink;
                MotorJointLink newLink = new MotorJointLink(this.articulationJoint, selected as Motor);
                if(oldLink != null)
                {
                    oldLink.DeregisterWithJointAndMotor();
                }
                // Read before the new link is registered: true only if the chosen motor had no
                // joint links before this pick.
                bool canHardLink = (selected as Motor).jointLinks.Count == 0;

                newLink.RegisterWithJointAndMotor();

                List<BotAnimationTrack> relinkedTracks = new List<BotAnimationTrack>();

                if (canHardLink)
                {
                    // In each clip at most one track is moved, and only one that animates the
                    // motor directly while the clip has no track for the joint at jointLinks[0],
                    // read after registration. For example, a clip with a track on the motor and
                    // none on that joint has that track retargeted to the joint and recorded for
                    // undo.
                    foreach(BotAnimationClip clip in AnimationManager.Instance.animationClips)
                    {
                        foreach(BotAnimationTrack track in clip.animationTracks)
                        {
                            //this animaitonTrack is unlinked but has animation data and it's animating the motor without a value animation track
                            if (track.animatable != null && track.animatable == selected && clip.GetAnimationTrackForAnimatable((selected as Motor).jointLinks[0].articulationJoint) == null)
                            {
                                track.animatable = (selected as Motor).jointLinks[0].articulationJoint;
                                relinkedTracks.Add(track);
                                break;
                            }
                        }
                    }
                }

                // One command holds the new link, the moved tracks and the old link, so a single
                // undo reverses all of them.
                MotorJointLinkCreatedCommandState commandState = new MotorJointLinkCreatedCommandState(newLink, relinkedTracks, oldLink);
                StudioUndo.Instance.RegisterCommandState(commandState);

                EventsManager.Instance.SendEvent(new UIEvent_JointMotorLinkChanged(articulationJoint.motorLink));
                EventsManager.Instance.SendEvent(new UIEvent_EndHint());
                Draw();
            }
            // The buttons are enabled again even when the pick was not a motor and nothing
            // changed.
            changeMotorButton.desiredInteractableState = true;
            selectMotorButton.desiredInteractableState = true;
        }
    }
}
