/*
 * Captures a motor's minimum and maximum signal, maximum speed and home signal for undo and redo.
 * The constructor copies the current configuration with CreateClone and DeepCopyOntoClone and
 * reads the home signal. Capture does the same for the new values after the edit. Apply and Revert
 * push those values through the motor's setters instead of replacing its configuration object,
 * then send a signal-changed event. Live state is not changed.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class MotorSignalsChangedCommandState : MotorCommandState {
    public SerializedMotorHardwareConfiguration oldConfiguration;
    public SerializedMotorHardwareConfiguration newConfiguration;
    public int oldHomeSignal;
    public int newHomeSignal;

    public void Capture()
    {
        newConfiguration = this.motor.serializedMotorHardwareConfiguration.CreateClone();
        this.motor.serializedMotorHardwareConfiguration.DeepCopyOntoClone(newConfiguration);
        newHomeSignal = motor.GetHomeSignal();
    }

    public MotorSignalsChangedCommandState(Motor motor)
    {
        this.motor = motor;

        oldConfiguration = this.motor.serializedMotorHardwareConfiguration.CreateClone();
        this.motor.serializedMotorHardwareConfiguration.DeepCopyOntoClone(oldConfiguration);
        oldHomeSignal = motor.GetHomeSignal();
    }

	/// <summary>
	/// The home signal is checked separately because it is not stored in the configuration
	/// snapshot. The rest is left to the configuration's own comparison.
	/// </summary>
	public override bool IsEquivilent()
	{
        if(oldHomeSignal != newHomeSignal)
        {
            return false;
        }

        return oldConfiguration.IsEquivilent(newConfiguration);
    }

    /// <summary>
    /// Only the minimum, maximum, home signal and maximum speed are taken from the snapshot. Every
    /// other configuration field on the motor stays as it is.
    /// </summary>
    public override void Apply() {
        motor.SetMinSignal(newConfiguration.MinSignal);
        motor.SetMaxSignal(newConfiguration.MaxSignal);
        motor.SetHomeSignal(newHomeSignal);
        motor.MaxSpeed = newConfiguration.MaxSpeed;

        EventsManager.Instance.SendEvent(new UIEvent_MotorSignalChanged(motor));
    }

    public override void Revert()
    {
        motor.SetMinSignal(oldConfiguration.MinSignal);
        motor.SetMaxSignal(oldConfiguration.MaxSignal);
        motor.MaxSpeed = oldConfiguration.MaxSpeed;
        motor.SetHomeSignal(oldHomeSignal);

        EventsManager.Instance.SendEvent(new UIEvent_MotorSignalChanged(motor));
    }

	public override string GetName()
	{
        return "Motor Offsets Changed";
    }
}
