using TMPro;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

#nullable enable

/// <summary>
/// The element of an animation track cell that is expanded, used for motor tracks
/// </summary>
public class AnimationTrackMotorSubcell : AnimationTrackBaseSubcell
{
    Motor motor = null!;

    /// <summary>
    /// A label containing the name of the motor
    /// </summary>
    [SerializeField] TextMeshProUGUI nameText = null!;

    /// <summary>
    /// A label containing the current signal value of the motor
    /// </summary>
    [SerializeField] TextMeshProUGUI signalText = null!;

    /// <summary>
    /// A displayed image for provide context about the type of motor
    /// </summary>
    [SerializeField] Image motorImage = null!;

    /// <summary>
    /// A utility class that provides icons for motor unit types
    /// </summary>
    [SerializeField] SerializedIconProvider iconProvider = null!;

    /// <summary>
    /// Has the element been configured yet
    /// </summary>
    private bool configured = false;

    public void Configure(Motor motor)
    {
        configured = true;
        this.motor = motor;
        // nameText and motorImage may not be assigned on some prefabs, so each is set only when
        // present.
        if (nameText != null)//quick hack here to fiux model designer sharing this track cell
            nameText.text = motor.Name;
        if (motorImage != null)
            iconProvider.SetIcon(motorImage, motor);
    }

    private void Update()
    {
        if (!configured)
            return;

        if (signalText == null)
            return;

        //update the signal readout
        int outSignalInt = Mathf.RoundToInt(Mathf.Lerp(motor!.GetMinSignal(), motor!.GetMaxSignal(), (motor.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget)!.targetMovement));

        if(motor is Stepper)
        {
            // For steppers a negative signal means counter-clockwise, and the sign of the signal
            // picks the direction sprite.
            string cwOrCCW = (outSignalInt < 0) ? "<sprite name=\"CounterClockwise\">" : "<sprite name=\"Clockwise\">";
            signalText.text = outSignalInt.ToString() + " " + cwOrCCW;
        }
        else
            signalText.text = outSignalInt.ToString() + " " + motor!.GetSignalDescription();
    }
}
