/*
 * Provides one selectable row of the joint offsets panel, standing for the minimum, maximum or
 * home offset of a joint. Configure binds the row to a joint and its panel, wires the number input
 * for the minimum and maximum rows, registers for events and draws. Clear undoes the registration
 * and the input hook, and the panel calls it before each Configure. Draw builds every label, color
 * and alpha from the joint's axis, its offsets and any linked motor, and runs again whenever an
 * event about this joint arrives. Clicking the row or focusing its input asks the panel to select
 * it, and the panel answers with SetActive or SetInactive.
 */
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;
using TMPro;
using JalveVio.Core.Transitionable;
using static JalveVio.Bottango.UI.UIEvent_JointMotorLinkChanged;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using static ArticulationJoint;
using UnityEngine.EventSystems;
using DG.Tweening;
using JalveVio.Core.CoreAnimation;

namespace JalveVio.Core.UI
{
    public class JointOffsetsPanelGizmo : MonoBehaviour, IEventResponder
    {
        /// <summary>
        /// Which of the three offsets this row stands for; set in the inspector and only read by
        /// this class.
        /// </summary>
        [SerializeField]
        private OffsetType offset = OffsetType.Minimum;

        [SerializeField]
        private TransitionableObject selectionTransition = default;

        [SerializeField] 
        private StudioFloatInputField offsetInput = default;

        [SerializeField]
        private TextMeshProUGUI signalLabel = default;
        [SerializeField]
        private TextMeshProUGUI motorName = default;

        [SerializeField]
        private TextMeshProUGUI inputLabel = default;

        [SerializeField]
        private GameObject hasMotorParent = default;

        [SerializeField]
        private Image selectedBackMotor = default;
        [SerializeField]
        private Image selectedBackJoint = default;

        [SerializeField]
        private Color goodSelection = Color.black;
        [SerializeField]
        private Color disabledSelection = Color.black;

        [SerializeField]
        private Color goodBacking = Color.black;
        [SerializeField]
        private Color disabledBacking = Color.black;


        [SerializeField]
        private Transform homeNeedle = default;

        [SerializeField]
        private TextMeshProUGUI jointTitleLabel = default;
        [SerializeField]
        private TextMeshProUGUI motorHomeTitleLabel = default;


        [SerializeField]
        private SerializedIconProvider iconProvider = default;

        [SerializeField]
        private Image motorIcon = default;
        [SerializeField]
        private Image homeLinkedIcon = default;
        [SerializeField] 
        private Image homeJointBackingImage = default;
        [SerializeField]
        private Image homeMotorBackingImage = default;
        [SerializeField]
        private CanvasGroup homeJointCanvasGroup = default;
        [SerializeField]
        private CanvasGroup homeMotorCanvasGroup = default;
        [SerializeField]
        private Image homeUnionSelectionImage = default;

        [SerializeField]
        private DirtyCoreTweenColor homeJointSelectionBackingTweener = default;
        [SerializeField]
        private DirtyCoreTweenColor homeMotorSelectionBackingTweener = default;

        /// <summary>
        /// Set by Configure; Draw and the input callbacks read the joint, and clicks and input
        /// focus are routed to the panel.
        /// </summary>
        ArticulationJoint joint;
        JointOffsetsPanel panel;
        /// <summary>
        /// Mirrors the panel's selection; Draw recolors the home backing images only while this is
        /// true.
        /// </summary>
        bool selected;

        public void Configure(ArticulationJoint joint, JointOffsetsPanel panel)
        {
            this.joint = joint;
            this.panel = panel;

            // The home row has no number input; its value is shown as derived from the offsets.
            if(offset != OffsetType.Home)
            {
                bool isMinimum = offset == OffsetType.Minimum;
                // The input receives a getter, a setter, a factory for a command state holding the
                // value before the edit, and a callback that writes the new value into that state.
                offsetInput.Configure(() => {
                    return isMinimum ? joint.offsetMin : joint.offsetMax;
                },
                (f) =>
                {
                    // An entry within float tolerance of the stored offset is ignored, so it
                    // causes no redraw and no change event.
                    if (!Mathf.Approximately(f, offset == OffsetType.Minimum ? joint.offsetMin : joint.offsetMax))
                    {
                        joint.ModifyOffset(f, offset);
                        Draw();
                        EventsManager.Instance.SendEvent(new UIEvent_JointOffsetsChanged(joint));
                    }
                },
                () => {
                    return new JointOffsetChangedCommandState(joint, isMinimum ? joint.offsetMin : joint.offsetMax, offset);
                },
                (cs, f) =>
                {
                    ((JointOffsetChangedCommandState)cs).newValue = f;
                });

                // Added with +=, which is why Clear nulls the handler before the row is configured
                // again.
                offsetInput.OnFocusStart += () => {
                    panel.SetGizmoActive(this.offset);
                };
            }

            // Registered on every Configure; Clear and OnDestroy unregister it.
            EventsManager.Instance.RegisterResponder(this);
            Draw();
        }

        private void Draw()
        {
            string axisType = string.Empty;
            string axisTypeType = string.Empty;
            // Position and rotation axes share the same colored letter and differ only in the
            // word.
            switch (joint.axis)
            {
                case ArticulationJoint.AxisType.PosX:
                    axisType = "<color=#e10000>X</color>";
                    axisTypeType = "Position";
                    break;
                case ArticulationJoint.AxisType.PosY:
                    axisType = "<color=#c5b000>Y</color>";
                    axisTypeType = "Position";
                    break;
                case ArticulationJoint.AxisType.PosZ:
                    axisType = "<color=#2B36B7>Z</color> ";
                    axisTypeType = "Position";
                    break;
                case ArticulationJoint.AxisType.RotX:
                    axisType = "<color=#e10000>X</color>";
                    axisTypeType = "Rotation";
                    break;
                case ArticulationJoint.AxisType.RotY:
                    axisType = "<color=#c5b000>Y</color>";
                    axisTypeType = "Rotation";
                    break;
                case ArticulationJoint.AxisType.RotZ:
                    axisType = "<color=#2B36B7>Z</color> ";
                    axisTypeType = "Rotation";
                    break;
            }

            //motors back
            if(joint.motorLink != null)
            {
                hasMotorParent.SetActive(true);

                motorName.text = joint.motorLink.motor.Name;

                // The signal follows the row: the linked motor's minimum, maximum or home signal.
                int signal = 0;
                if(offset == OffsetType.Minimum)
                {
                    signal = joint.motorLink.motor.GetMinSignal();
                }
                else if(offset == OffsetType.Maximum)
                {
                    signal = joint.motorLink.motor.GetMaxSignal();
                }
                else
                {
                    signal = joint.motorLink.motor.GetHomeSignal();
                }

                string unit = "";
                // The unit depends on the motor type: servos show PWM, and steppers show a
                // direction sprite for the ends and Steps for home. Custom motors show Signal, and
                // any other motor type gets no unit.
                if (joint.motorLink.motor is Servo)
                {
                    unit = "PWM";
                }
                else if (joint.motorLink.motor is Stepper)
                {
                    if(offset == OffsetType.Minimum)
                    {
                        unit = "<sprite name=\"CounterClockwise\">";
                    }
                    else if (offset == OffsetType.Maximum)
                    {
                        unit = "<sprite name=\"Clockwise\">";
                    }
                    else
                    {
                        unit = "Steps";
                    }
                }
                else if (joint.motorLink.motor is CustomMotor)
                {
                    unit = "Signal";
                }


                // For example, a servo row with signal 1500 reads 1500 PWM.
                signalLabel.text = signal.ToString() + " " + unit;
                iconProvider.SetIcon(motorIcon, joint.motorLink.motor);

                if (offset == OffsetType.Home)
                {
                    // The home signal as a fraction of the motor's range, clamped to 0..1: min
                    // 1000, max 2000 and home 1500 give 0.50, and equal min and max give 0.
                    float normalized = Mathf.InverseLerp(joint.motorLink.motor.GetMinSignal(), joint.motorLink.motor.GetMaxSignal(), joint.motorLink.motor.GetHomeSignal());
                    motorHomeTitleLabel.text = "Motor's Home <sprite name=\"knob\"> <b><u>" + normalized.ToString("F2") + "</U>:";

                    // The linked icon appears only when the joint and the motor have no home
                    // conflict.
                    homeLinkedIcon.gameObject.SetActive(!joint.motorLink.HasHomeConflict());

                    // Without a conflict, both halves are at full strength and share one union
                    // selection image instead of separate backs.
                    if (!joint.motorLink.HasHomeConflict())
                    {
                        selectedBackJoint.gameObject.SetActive(false);
                        selectedBackMotor.gameObject.SetActive(false);

                        homeJointCanvasGroup.alpha = 1f;
                        homeMotorCanvasGroup.alpha = 1f;

                        homeUnionSelectionImage.gameObject.SetActive(true);

                        // The backing images are recolored right away only when the row is
                        // selected, while the tweeners' end colors are set in every case.
                        if (selected)
                        {
                            homeJointBackingImage.color = goodBacking;
                            homeMotorBackingImage.color = goodBacking;
                        }

                        homeJointSelectionBackingTweener.endColor = goodBacking;
                        homeMotorSelectionBackingTweener.endColor = goodBacking;
                    }
                    else //conflict
                    {
                        // With a conflict, each half gets its own selection back, and the strategy
                        // decides which half is drawn as winning.
                        selectedBackJoint.gameObject.SetActive(true);
                        selectedBackMotor.gameObject.SetActive(true);
                        homeUnionSelectionImage.gameObject.SetActive(false);

                        if (joint.motorLink.conflictResolutionStrategy == MotorJointLink.ConflictResolutionStrategy.UsePrimaryJointHome)
                        {
                            selectedBackJoint.color = goodSelection;
                            selectedBackMotor.color = disabledSelection;

                            homeJointCanvasGroup.alpha = 1f;
                            // The losing half is dimmed to 0.6 alpha and gets the disabled colors.
                            homeMotorCanvasGroup.alpha = 0.6f;

                            homeJointSelectionBackingTweener.endColor = goodBacking;
                            homeMotorSelectionBackingTweener.endColor = disabledBacking;

                            if (selected)
                            {
                                homeJointBackingImage.color = goodBacking;
                                homeMotorBackingImage.color = disabledBacking;
                            }
                        }
                        else //motor wins
                        {
                            // Any strategy other than UsePrimaryJointHome is drawn as the motor's
                            // home winning.
                            selectedBackJoint.color = disabledSelection;
                            selectedBackMotor.color = goodSelection;

                            homeJointCanvasGroup.alpha = 0.6f;
                            homeMotorCanvasGroup.alpha = 1f;

                            homeJointSelectionBackingTweener.endColor = disabledBacking;
                            homeMotorSelectionBackingTweener.endColor = goodBacking;

                            if (selected)
                            {
                                homeJointBackingImage.color = disabledBacking;
                                homeMotorBackingImage.color = goodBacking;
                            }
                        }                        
                    }
                }
                else
                {
                    // Minimum and maximum rows with a motor highlight only the motor side.
                    selectedBackJoint.gameObject.SetActive(false);
                    selectedBackMotor.gameObject.SetActive(true);
                }


            }
            else
            {
                // Without a motor only the joint side exists, so it always shows the good
                // selection color.
                hasMotorParent.SetActive(false);

                selectedBackJoint.gameObject.SetActive(true);
                selectedBackJoint.color = goodSelection;

                if (offset == OffsetType.Home)
                {
                    homeJointCanvasGroup.alpha = 1f;
                    homeUnionSelectionImage.gameObject.SetActive(false);

                    if (selected)
                    {
                        homeJointBackingImage.color = goodBacking;
                        homeMotorBackingImage.color = goodBacking;
                    }

                    homeJointSelectionBackingTweener.endColor = goodBacking;
                    homeMotorSelectionBackingTweener.endColor = goodBacking;

                }

                selectedBackMotor.gameObject.SetActive(false);
            }


            //joints back
            if(offset == OffsetType.Home)
            {
                // The joint's home is the zero offset, placed as a fraction of the offset range.
                // With offsetMin -30 and offsetMax 90 this gives 30/120 = 0.25; a zero outside the
                // range clamps to 0 or 1.
                float normalized = Mathf.InverseLerp(joint.offsetMin, joint.offsetMax, 0);
                jointTitleLabel.text = "Joint's Home <sprite name=\"knob\"> <b><u>" + normalized.ToString("F2") + "</U>:";

                // A fraction of 0 turns the needle to +90 degrees, 1 turns it to -90, and 0.25
                // gives Lerp(90, -90, 0.25) = 45.
                homeNeedle.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(90, -90, normalized));
            }
            else
            {
                // The ends are labelled with their fixed knob positions: 0.00 for the minimum and
                // 1.00 for the maximum.
                float offsetVal = offset == OffsetType.Minimum ? 0 : 1;

                jointTitleLabel.text = axisType + " " + axisTypeType + " at <sprite name=\"knob\"> <b><u>" + offsetVal.ToString("F2") + "</U>:";
                // For a RotY joint this reads Home, a colored Y, Rotation and a plus sign.
                inputLabel.text = "Home " + axisType + " " + axisTypeType + " +";
            }
        }

        /// <summary>
        /// Guarded, because the events manager may already be null when this object is destroyed.
        /// </summary>
        public void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public void SetActive()
        {
            selected = true;
            selectionTransition.Show();
        }

        public void SetInactive()
        {
            selected = false;
            selectionTransition.IgnoreNextSetInactive();
            selectionTransition.Hide();
        }

        /// <summary>
        /// The panel then deactivates the previous row and activates this one, or does nothing if
        /// this row is already selected.
        /// </summary>
        public void HandleClick()
        {
            panel.SetGizmoActive(offset);
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            // Each event causes a redraw only when it concerns this row's joint.
            if (baseEvent is UIEvent_ArticulationJointAxisChanged jointAxisChanged)
            {
                if(jointAxisChanged.joint == joint)
                {
                    Draw();
                }
            }
            else if(baseEvent is UIEvent_JointMotorLinkChanged jointMotorLinkChanged)
            {
                // The link-changed event names a motor link, so its joint is reached through
                // articulationJoint.
                if (jointMotorLinkChanged.joint.articulationJoint == joint)
                {
                    Draw();
                }
            }
            else if(baseEvent is UIEvent_JointMotorLinkDeleted jointMotorLinkDeleted)
            {
                if (jointMotorLinkDeleted.joint == joint)
                {
                    Draw();
                }
            }
            else if(baseEvent is UIEvent_JointOffsetsChanged offsetsChanged)
            {
                if (offsetsChanged.joint == joint)
                {
                    Draw();
                }
            }
            else if(baseEvent is UIEvent_MotorLinkConflictResolutionStrategyChanged strategyChanged)
            {
                // Only the home row draws the conflict strategy, so the other rows ignore this
                // event.
                if(strategyChanged.jointLink.articulationJoint == joint && offset == OffsetType.Home)
                {
                    Draw();
                }
            }
        }

        /// <summary>
        /// Leaves the row unbound from events and input focus until the next Configure.
        /// </summary>
        public void Clear()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }

            if(offsetInput != null)
            {
                offsetInput.OnFocusStart = null;
            }
        }
    }
}
