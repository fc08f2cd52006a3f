/*
 * Captures a motor's whole hardware configuration before and after an edit. The constructor clones
 * the current configuration and fills the clone with DeepCopyOntoClone to make the old snapshot.
 * Capture does the same to make the new snapshot and must run after the edit. Apply and Revert
 * build another clone of a snapshot the same way and install it on the motor. The motor therefore
 * gets a new object instead of the stored snapshot itself. They then turn the motor off live and
 * send a live-changed event.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class MotorHardwareConfigurationChangedCommandState : MotorCommandState {
    public SerializedMotorHardwareConfiguration oldConfiguration;
    public SerializedMotorHardwareConfiguration newConfiguration;

    public void Capture()
    {
        newConfiguration = this.motor.serializedMotorHardwareConfiguration.CreateClone();
        this.motor.serializedMotorHardwareConfiguration.DeepCopyOntoClone(newConfiguration);
    }

    public MotorHardwareConfigurationChangedCommandState(Motor motor)
    {
        this.motor = motor;
        oldConfiguration = this.motor.serializedMotorHardwareConfiguration.CreateClone();
        this.motor.serializedMotorHardwareConfiguration.DeepCopyOntoClone(oldConfiguration);
    }

    public override void Apply() {
        // Installing a fresh copy instead of newConfiguration itself keeps the snapshot apart from
        // the motor's object, so later edits to the motor do not change it.
        SerializedMotorHardwareConfiguration clone = newConfiguration.CreateClone();
        newConfiguration.DeepCopyOntoClone(clone);
        this.motor.serializedMotorHardwareConfiguration = clone;

        this.motor.SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(motor, false));
    }

	/// <summary>
	/// The configuration does its own comparison. newConfiguration stays null until Capture runs.
	/// </summary>
	public override bool IsEquivilent()
	{
        return oldConfiguration.IsEquivilent(newConfiguration);
    }

    public override void Revert()
    {
        SerializedMotorHardwareConfiguration clone = oldConfiguration.CreateClone();
        oldConfiguration.DeepCopyOntoClone(clone);
        this.motor.serializedMotorHardwareConfiguration = clone;

        this.motor.SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(motor, false));
    }

	public override string GetName()
	{
        return "Motor Configuration Changed";
    }
}
