/*
 * Provides a spring-back slider that nudges one motor signal, min, home or max, while it is held.
 * HandleDown starts a drag and an undo command. Each frame, Update turns the slider's distance
 * from center into a signal rate shaped by an animation curve, accumulates fractions and applies
 * whole units, jogging the motor so the change shows. HandleUp springs the slider back, fades the
 * arrow images and registers the undo command. Configure must run first to set the state and the
 * motor.
 */
using DG.Tweening;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.UI;

public class MotorConfigurationSignalSlider : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private TransitionableObject transition;
    [SerializeField] private AnimationCurve curve;
    [SerializeField] private Color offColor;
    [SerializeField] private Color onColor;
    [SerializeField] private Image leftImage;
    [SerializeField] private Image rightImage;

    private MotorConfigurationPanel.GizmoState state;
    private Motor motor;
    private bool sliding;
    /// <summary>
    /// Fractional signal carried between frames, so slow rates still add up to whole units.
    /// </summary>
    float incrementalSignal;
    /// <summary>
    /// Created in HandleDown and captured in HandleUp, so one drag becomes one undo step.
    /// </summary>
    private MotorSignalsChangedCommandState cs;

    public void Configure(MotorConfigurationPanel.GizmoState state, Motor motor)
    {
        this.state = state;
        this.motor = motor;
        sliding = false;

        // Center 0.5 means no change; the left side lowers the signal and the right side raises
        // it.
        slider.SetValueWithoutNotify(0.5f);
    }

    public void Show(bool animated)
    {
        transition.Show(animated);
    }

    public void Hide(bool animated)
    {
        transition.Hide(animated);
    }

    public void HandleDown()
    {
        sliding = true;
        incrementalSignal = 0;
        cs = new MotorSignalsChangedCommandState(motor);
    }

    public void HandleUp()
    {
        sliding = false;

        leftImage.DOColor(offColor, 0.25f);
        rightImage.DOColor(offColor, 0.25f);
        // Tweens the slider back to center over 0.25 seconds; Update ignores this because sliding
        // is already false.
        DOTween.To(() => slider.value, v => slider.value = v, 0.5f, 0.25f);

        cs.Capture();
        StudioUndo.Instance.RegisterCommandState(cs);
    }

    public void Update()
    {
        if (!sliding)
        {
            return;
        }
        var sliderValue = slider.value;

        bool right = false;
        float value = 0;

        // Turns the slider into a magnitude of 0..1 measured from center: 0.75 gives 0.5 to the
        // right, and 0.1 gives 0.8 to the left.
        if (sliderValue > 0.5f)
        {
            value = Mathf.InverseLerp(0.5f, 1.0f, sliderValue);
            right = true;
        }
        else if (sliderValue < 0.5f)
        {
            value = Mathf.InverseLerp(0.5f, 0.0f, sliderValue);
        }

        // Magnitudes up to 0.05 are ignored, so a slider resting near center leaves the signal
        // alone.
        const float deadzone = 0.05f;
        if (value > deadzone)
        {
            int sliderSpeed = motor.GetMaxSignalSliderSpeed(); //signal per second
            // With a max speed of 100 per second, a curve value of 0.5 and a 0.02 second frame,
            // this adds 1.0.
            incrementalSignal += sliderSpeed * curve.Evaluate(value) * Time.deltaTime;
            // Floor works on the positive accumulator; the direction is applied afterwards.
            int wholeSignalToChange = Mathf.FloorToInt(incrementalSignal);

            if (wholeSignalToChange != 0)
            {

                if (!right) { wholeSignalToChange *= -1; }

                switch (state)
                {
                    case MotorConfigurationPanel.GizmoState.Min:
                        motor.SetMinSignal(motor.GetMinSignal() + wholeSignalToChange);

                        // DYNAMIXEL motors are jogged instantly to movement 0, so the motor sits
                        // at the new min.
                        if (motor is Dynamixel)
                        {
                            var targetsList = new List<IAnimatableDriverTarget> {

                            new MovementDriverTarget(
                                motor.GetAnimatableDriver(),
                                0)
                            };
                            Jogger.JogParams jogParms = new Jogger.JogParams(targetsList);

                            jogParms.instant = true;
                            jogParms.forceIfAlreadyAtTarget = true;
                            Jogger.SendJog(jogParms);
                        }
                        break;
                    case MotorConfigurationPanel.GizmoState.Home:
                        // After each home change, the motor is jogged instantly to its home
                        // target.
                        motor.SetHomeSignal(motor.GetHomeSignal() + wholeSignalToChange);
                        var homeDriverTarget = motor.GetAnimatableDriver().GetHomeTarget();
                        var homeMovement = motor.GetHomeMovement();

                        var homeTargetsList = new List<IAnimatableDriverTarget> {
                        homeDriverTarget
                        };
                        Jogger.JogParams homeJogParms = new Jogger.JogParams(homeTargetsList);

                        homeJogParms.instant = true;
                        Jogger.SendJog(homeJogParms);
                        break;
                    case MotorConfigurationPanel.GizmoState.Max:
                        motor.SetMaxSignal(motor.GetMaxSignal() + wholeSignalToChange);
                        // DYNAMIXEL motors are jogged instantly to movement 1, so the motor sits
                        // at the new max.
                        if (motor is Dynamixel)
                        {
                            var targetsList = new List<IAnimatableDriverTarget> {

                            new MovementDriverTarget(
                                motor.GetAnimatableDriver(),
                                1)
                            };
                            Jogger.JogParams jogParms = new Jogger.JogParams(targetsList);

                            jogParms.instant = true;
                            jogParms.forceIfAlreadyAtTarget = true;
                            Jogger.SendJog(jogParms);
                        }
                        break;
                }

                EventsManager.Instance.SendEvent(new UIEvent_MotorSignalChanged(motor));

                // Keeps only the fractional remainder; 2.3 becomes 0.3.
                incrementalSignal %= 1.0f;

                //set colors
                if (right)
                {
                    // The arrow on the dragged side brightens with the magnitude; colors change
                    // only on frames that applied a signal change.
                    rightImage.color = Color.Lerp(offColor, onColor, value);
                    leftImage.color = offColor;
                }
                else
                {
                    leftImage.color = Color.Lerp(offColor, onColor, value);
                    rightImage.color = offColor;
                }
            }
        }

    }
}
