/*
 * Runs one min, max or home gizmo of a motor configuration panel; the serialized gizmoState picks
 * which one. Configure binds the motor and panel, registers for events and wires the optional
 * input fields. Signal edits are cached while typing and applied on focus end through
 * SetMotorOffset. Each edit is wrapped in an undo snapshot that is opened at focus start. Home
 * edits also turn the knob and jog the motor home. For steppers, a min or max value can be shown
 * negated, and HandleInverted refreshes the direction cues. Clear and OnDestroy unregister the
 * gizmo.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;

public class MotorConfigurationGizmo : MonoBehaviour, IEventResponder
{
    /// <summary>
    /// Set by Configure; the input callbacks, event handling and title building all read it.
    /// </summary>
    protected Motor motor = null;

    [SerializeField] protected MotorConfigurationPanel.GizmoState gizmoState = MotorConfigurationPanel.GizmoState.Min;
    [SerializeField] protected TransitionableObject selectionTransition = null;
    [SerializeField] protected StudioIntInputField signalInput = null;
    [SerializeField] private TextMeshProUGUI titleText = null;
    [SerializeField] private StudioFloatInputField movementInput = null;
    [SerializeField] private GameObject stepperDirectionArrow = null;
    [SerializeField] private Transform knobParent = null;
    [SerializeField] private MotorConfigurationSignalSlider signalSlider = null;
    /// <summary>
    /// Value entered in the signal field, in motor units with the display negation undone; compared
    /// against the motor on focus end.
    /// </summary>
    protected int cachedSignal;
    /// <summary>
    /// Snapshot opened at focus start, then captured and registered with undo at focus end.
    /// </summary>
    protected MotorSignalsChangedCommandState signalCommandState;
    protected MotorConfigurationPanel panel = null;

    public virtual void Configure(Motor motor, MotorConfigurationPanel panel)
    {
        this.panel = panel;
        this.motor = motor;

        EventsManager.Instance.RegisterResponder(this, true);

        if (signalInput != null)
        {
            if (gizmoState == MotorConfigurationPanel.GizmoState.Min)
            {
                cachedSignal = motor.GetMinSignal();
                // Motor units, not the shown value: a stepper with min -200 and max 800 shows its
                // minimum as 200 but caches -200.
            }
            else if (gizmoState == MotorConfigurationPanel.GizmoState.Max)
            {
                cachedSignal = motor.GetMaxSignal();
            }
            else if (gizmoState == MotorConfigurationPanel.GizmoState.Home)
            {
                cachedSignal = motor.GetHomeSignal();
            }

            // The getter shows min or max negated when InvertStepperSignal says so, shows home
            // unchanged, and returns 0 for any other state.
            signalInput.Configure(() =>
            {
                return gizmoState == MotorConfigurationPanel.GizmoState.Min ? motor is Stepper stepperMotorMin && InvertStepperSignal(gizmoState) ? motor.GetMinSignal() * -1 : motor.GetMinSignal()
                : gizmoState == MotorConfigurationPanel.GizmoState.Max ? motor is Stepper stepperMotorMax && InvertStepperSignal(gizmoState) ? motor.GetMaxSignal() * -1 : motor.GetMaxSignal()
                : gizmoState == MotorConfigurationPanel.GizmoState.Home ? motor.GetHomeSignal() : 0;
            },
            (int val) =>
            {
                // Undoes the display negation: with min -200 and max 800, typing 300 into the min
                // field caches -300.
                if (motor is Stepper stepperMotor && InvertStepperSignal(gizmoState))
                    val *= -1;
                cachedSignal = val;
            },
            () => { return null; },
            (ICommandState cs, int val) => { },
            null);

            // Focusing makes this gizmo the panel's active one and snapshots the motor's signals
            // for undo before any edit.
            signalInput.OnFocusStart += () =>
            {
                HandleClick();
                signalCommandState = new MotorSignalsChangedCommandState(motor);
            };

            signalInput.OnFocusEnd += () =>
            {
                // A canceled edit leaves the motor untouched and registers no undo step.
                if (signalInput.inputField.wasCanceled)
                    return;

                if (gizmoState == MotorConfigurationPanel.GizmoState.Min)
                {
                    // Writes only when the cached value differs, then re-syncs the cache from the
                    // value the motor now holds.
                    if (motor.GetMinSignal() != cachedSignal)
                    {
                        SetMotorOffset(cachedSignal);
                        cachedSignal = motor.GetMinSignal();

                        // Dynamixel motors are jogged to movement 0f here (1f for max).
                        // forceIfAlreadyAtTarget sends the jog even if the motor is already at
                        // that position.
                        if (motor is Dynamixel)
                        {
                            Jogger.SendJog(new Jogger.JogParams(new List<IAnimatableDriverTarget>() { new MovementDriverTarget(motor.GetAnimatableDriver(), 0f) }) { forceIfAlreadyAtTarget = true });
                        }
                    }
                }
                else if (gizmoState == MotorConfigurationPanel.GizmoState.Max)
                {
                    if (motor.GetMaxSignal() != cachedSignal)
                    {
                        SetMotorOffset(cachedSignal);
                        cachedSignal = motor.GetMaxSignal();

                        if (motor is Dynamixel)
                        {
                            Jogger.SendJog(new Jogger.JogParams(new List<IAnimatableDriverTarget>() { new MovementDriverTarget(motor.GetAnimatableDriver(), 1f) }) { forceIfAlreadyAtTarget = true });
                        }
                    }
                }
                else if (gizmoState == MotorConfigurationPanel.GizmoState.Home)
                {
                    // Home is rewritten only when it changed, but the knob update and the jog run
                    // on every committed edit.
                    if (motor.GetHomeSignal() != cachedSignal)
                    {
                        SetMotorOffset(cachedSignal);
                        cachedSignal = motor.GetHomeSignal();
                    }

                    if (knobParent != null)
                    {
                        Vector3 goalKnobRotation = knobParent.transform.localRotation.eulerAngles;
                        // Maps home's 0–1 position between min and max onto +90 to -90 degrees:
                        // min 0, max 1000, home 250 gives 0.25 and then 45 degrees.
                        goalKnobRotation.z = Mathf.Lerp(90, -90, Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal()));
                        knobParent.transform.localRotation = Quaternion.Euler(goalKnobRotation);
                    }

                    JogToHome();
                }

                // The undo step is registered even when no value changed.
                signalCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(signalCommandState);
            };
        }

        RebuildTitleText();

        if (signalInput != null)
            signalInput.overrideString = "{0} " + motor.GetSignalDescription();

        if (movementInput != null)
        {
            // Edits home as a fraction of the min–max range. Unlike the signal field, the setter
            // writes to the motor right away: 0.5 with min 1000 and max 2000 stores 1500, rounded
            // to an int.
            movementInput.Configure(() =>
            {
                // Mathf.InverseLerp returns 0 when min equals max.
                return Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal());
            },
            (float val) =>
            {
                motor.SetHomeSignal(Mathf.RoundToInt(Mathf.Lerp(motor.GetMinSignal(), motor.GetMaxSignal(), val)));
            },
            () => { return null; },
            (ICommandState cs, float val) => { },
            null);

            movementInput.OnFocusStart += () =>
            {
                HandleClick();
                signalCommandState = new MotorSignalsChangedCommandState(motor);
            };

            movementInput.OnFocusEnd += () =>
            {
                // Captures the home value that the setter has already written during editing.
                signalCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(signalCommandState);

                if (gizmoState == MotorConfigurationPanel.GizmoState.Home)
                {
                    if (knobParent != null)
                    {
                        Vector3 goalKnobRotation = knobParent.transform.localRotation.eulerAngles;
                        goalKnobRotation.z = Mathf.Lerp(90, -90, Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal()));
                        knobParent.transform.localRotation = Quaternion.Euler(goalKnobRotation);
                    }

                    JogToHome();
                }
            };
        }
        
        // The stepper home gizmo never uses the slider: it is hidden but not configured, and
        // SetActive and SetInactive skip it for the same case.
        if(motor is Stepper && gizmoState == MotorConfigurationPanel.GizmoState.Home)
        {
            signalSlider.Hide(false);
        }
        else
        {
            signalSlider.Configure(gizmoState, motor);
            signalSlider.Hide(false);
        }

        // Initial knob placement, using the same mapping as the focus-end handlers.
        if (gizmoState == MotorConfigurationPanel.GizmoState.Home && knobParent != null)
        {
            Vector3 goalKnobRotation = knobParent.transform.localRotation.eulerAngles;
            goalKnobRotation.z = Mathf.Lerp(90, -90, Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal()));
            knobParent.transform.localRotation = Quaternion.Euler(goalKnobRotation);
        }
    }

    public virtual void Clear()
    {
        // Unregisters first, so events stop even when there is no signal field.
        EventsManager.Instance.RegisterResponder(this, false);

        // Handlers are cleared only when a signal field exists; the movement field's handlers are
        // cleared inside that branch.
        if (signalInput == null)
            return;       

        // Assigning null drops every handler Configure added, so a later Configure does not stack
        // duplicates.
        signalInput.OnFocusStart = null;
        signalInput.OnFocusEnd = null;

        if (movementInput != null)
        {
            movementInput.OnFocusStart = null;
            movementInput.OnFocusEnd = null;
        }
    }

    public virtual void OnDestroy()
    {
        // Skips unregistering when the events manager no longer exists.
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void SetActive()
    {
        // Shows only when hidden, so a transition already shown is not restarted.
        if (!selectionTransition.IsShown())
        {
            selectionTransition.Show();
        }

        if (motor is Stepper && gizmoState == MotorConfigurationPanel.GizmoState.Home)
        {
            return;
        }

        signalSlider.Show(true);
    }

    public void SetInactive()
    {
        if (selectionTransition.IsShown())
        {
            selectionTransition.IgnoreNextSetInactive();
            selectionTransition.Hide();
        }

        if (motor is Stepper && gizmoState == MotorConfigurationPanel.GizmoState.Home)
        {
            return;
        }

        signalSlider.Hide(true);
    }

    public void HandleClick()
    {
        this.panel.SetGizmoActive(gizmoState);
    }

    public virtual void HandleEvent(BaseEvent baseEvent)
    {
        // Only the home gizmo reacts, because its title and knob depend on min, max and home; the
        // min and max titles stay fixed at 0.0 and 1.0.
        if (baseEvent is UIEvent_MotorSignalChanged)
        {
            if (gizmoState == MotorConfigurationPanel.GizmoState.Home)
            {
                if (titleText != null)
                    titleText.text = motor.GetSignalDescription() + " at \r\n<sprite name=\"knob\"> <b><u>" + Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal()).ToString("f2") + "</U>:";

                if (knobParent != null)
                {
                    Vector3 goalKnobRotation = knobParent.transform.localRotation.eulerAngles;
                    goalKnobRotation.z = Mathf.Lerp(90, -90, Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal()));
                    knobParent.transform.localRotation = Quaternion.Euler(goalKnobRotation);
                }
            }
        }
    }

    /// <summary>
    /// Writes the signal that matches this gizmo's state, then broadcasts the change so that
    /// registered responders, such as a home gizmo, can refresh.
    /// </summary>
    protected void SetMotorOffset(int offset)
    {
        if (gizmoState == MotorConfigurationPanel.GizmoState.Min)
        {
            motor.SetMinSignal(offset);
        }
        else if (gizmoState == MotorConfigurationPanel.GizmoState.Max)
        {
            motor.SetMaxSignal(offset);
        }
        else if (gizmoState == MotorConfigurationPanel.GizmoState.Home)
        {
            motor.SetHomeSignal(offset);
        }

        EventsManager.Instance.SendEvent(new UIEvent_MotorSignalChanged(motor));
    }

    protected void JogToHome()
    {
        // Jogs to the driver's home target, without the force flag the Dynamixel jogs use.
        Jogger.SendJog(new List<IAnimatableDriverTarget>() { motor.GetAnimatableDriver().GetHomeTarget() });
    }

    /// <summary>
    /// Decides whether a stepper value is shown negated: min when min &lt; max, max when max &lt;
    /// min. With min 800 and max -200, the min field shows 800 and the max field shows 200.
    /// Non-steppers are never negated.
    /// </summary>
    private bool InvertStepperSignal(MotorConfigurationPanel.GizmoState gizmoState)
    {
        if (!(motor is Stepper))
            return false;

        int minSignal = motor.GetMinSignal();
        int maxSignal = motor.GetMaxSignal();

        return (gizmoState == MotorConfigurationPanel.GizmoState.Min && minSignal < maxSignal) ||
                (gizmoState == MotorConfigurationPanel.GizmoState.Max && maxSignal < minSignal);
    }

    /// <summary>
    /// Recomputes the title and direction arrow from the current order of min and max.
    /// </summary>
    public void HandleInverted()
    {
        RebuildTitleText();

        if (stepperDirectionArrow != null)
        {
            // The min arrow is unflipped when min < max and mirrored on x otherwise. The max arrow
            // follows the opposite rule, so the two arrows always point opposite ways.
            if (gizmoState == MotorConfigurationPanel.GizmoState.Min)
            {
                if (motor.GetMinSignal() < motor.GetMaxSignal())
                {
                    stepperDirectionArrow.transform.localScale = Vector3.one;
                }
                else
                {
                    stepperDirectionArrow.transform.localScale = new Vector3(-1, 1, 1);
                }
            }
            else if (gizmoState == MotorConfigurationPanel.GizmoState.Max)
            {
                if (motor.GetMaxSignal() > motor.GetMinSignal())
                {
                    stepperDirectionArrow.transform.localScale = new Vector3(-1, 1, 1);
                }
                else
                {
                    stepperDirectionArrow.transform.localScale = Vector3.one;
                }
            }
        }
    }

    private void RebuildTitleText()
    {
        if (titleText != null)
        {
            // Min shows 0.0, max shows 1.0, and home shows its 0–1 fraction to two decimals; any
            // other state falls back to 0.0.
            string positionString = "0.0";
            if (gizmoState == MotorConfigurationPanel.GizmoState.Max)
                positionString = "1.0";
            else if (gizmoState == MotorConfigurationPanel.GizmoState.Home)
                positionString = Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal()).ToString("f2");

            titleText.text = motor.GetSignalDescription() + " at \r\n<sprite name=\"knob\"> <b><u>" + positionString + "</U>:";
            // Steppers get a direction prefix. Min reads Counterclockwise and max reads Clockwise
            // when min < max, and both swap when the order reverses. Equal values give Clockwise
            // for min and Counterclockwise for max.
            if (motor is Stepper)
            {
                string goalString = "";
                if (gizmoState == MotorConfigurationPanel.GizmoState.Min)
                {
                    if (motor.GetMinSignal() < motor.GetMaxSignal())
                        goalString = "Counterclockwise ";

                    else
                        goalString = "Clockwise ";
                }
                else if (gizmoState == MotorConfigurationPanel.GizmoState.Max)
                {
                    if (motor.GetMaxSignal() > motor.GetMinSignal())
                        goalString = "Clockwise ";
                    else
                        goalString = "Counterclockwise ";
                }

                titleText.text = goalString + titleText.text;
            }
        }
    }
}
