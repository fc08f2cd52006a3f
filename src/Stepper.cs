/*
 * Stepper motor part whose signal is a step count. Its limits are stored as counterclockwise and
 * clockwise step counts in the stepper configuration, clamped by the motor's signal range. Each
 * real change pushes a fresh hardware configuration through RefreshSerialHardwareConfiguration.
 * GenerateSerialHardwareConfiguration turns the stored wiring into either a four-pin or a
 * step/direction hardware configuration, with range taken from a follower post processor when one
 * applies. Home is fixed at step 0, and a stepper is not always synchronized, so it drives to home
 * when it becomes synchronized.
 */
using CalveVan;
using Newtonsoft.Json;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class Stepper : Motor
{
    public enum ValidAutoSync
    {
        Both,
        Clockwise,
        CounterClockwise,
        None
    }

    /// <summary>
    /// Defaults to Both.
    /// </summary>
    public ValidAutoSync validAutoSync = ValidAutoSync.Both;

    /// <summary>
    /// The setter adjusts the value before storing it, and only a real change triggers a hardware
    /// refresh.
    /// </summary>
    [JsonIgnore]
    public int MaxCounterClockwise
    {
        get
        {
            return ((SerializedStepperHardwareConfiguration)serializedMotorHardwareConfiguration).MaxCounterSteps;
        }
        set
        {
            // Stops both limits from being zero at once: setting 0 while the clockwise limit is 0
            // stores -1, which keeps a one-step range.
            if (value == 0 && MaxClockwise == 0)
            {
                value = -1;
            }

            // Values beyond the motor range are clamped with their sign kept: with a range of
            // 1000, -1500 becomes -1000 and 1500 becomes 1000.
            if (Mathf.Abs(value) > GetMaxMotorSignalRange())
            {
                if (value >= 0)
                {
                    value = GetMaxMotorSignalRange();
                }
                else
                {
                    value = GetMaxMotorSignalRange() * -1;
                }
            }

            bool changed = (((SerializedStepperHardwareConfiguration)serializedMotorHardwareConfiguration).MaxCounterSteps != value);
            ((SerializedStepperHardwareConfiguration)serializedMotorHardwareConfiguration).MaxCounterSteps = value;
            if (changed)
            {
                RefreshSerialHardwareConfiguration();
            }
        }
    }

    [JsonIgnore]
    public int MaxClockwise
    {
        get
        {
            return ((SerializedStepperHardwareConfiguration)serializedMotorHardwareConfiguration).MaxClockSteps;
        }
        set
        {
            // Same rule as the counterclockwise setter, but the zero case becomes +1.
            if (value == 0 && MaxCounterClockwise == 0)
            {
                value = 1;
            }

            if (Mathf.Abs(value) > GetMaxMotorSignalRange())
            {
                if (value >= 0)
                {
                    value = GetMaxMotorSignalRange();
                }
                else
                {
                    value = GetMaxMotorSignalRange() * -1;
                }
            }

            bool changed = (((SerializedStepperHardwareConfiguration)serializedMotorHardwareConfiguration).MaxClockSteps != value);
            ((SerializedStepperHardwareConfiguration)serializedMotorHardwareConfiguration).MaxClockSteps = value;
            if (changed)
            {
                RefreshSerialHardwareConfiguration();
            }
        }
    }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        // New steppers start as step/direction wiring on pins 0 and 1, at speed 400, with limits
        // -100 to 100. The configuration is set up before base.InitAsNew runs, so anything reached
        // from there that reads it finds it.
        this.serializedMotorHardwareConfiguration = new SerializedStepDirStepperHardwareConfiguration();
        this.serializedMotorHardwareConfiguration.MaxSpeed = 400;
        ((SerializedStepDirStepperHardwareConfiguration)this.serializedMotorHardwareConfiguration).MaxCounterSteps = -100;
        ((SerializedStepDirStepperHardwareConfiguration)this.serializedMotorHardwareConfiguration).MaxClockSteps = 100;
        ((SerializedStepDirStepperHardwareConfiguration)this.serializedMotorHardwareConfiguration).StepPin = 0;
        ((SerializedStepDirStepperHardwareConfiguration)this.serializedMotorHardwareConfiguration).DirPin = 1;

        hornRange = 360;
        hornClockwise = true;

        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<StepperView>();

        if (Name == string.Empty)
        {
            Name = "Stepper Motor";
        }

        base.AttachView(instantiatedView, arguments);
    }

    /// <summary>
    /// Width of the step range: limits -100 and 100 give 200.
    /// </summary>
    public override float GetSignalSizeDelta()
    {
        return (float)(MaxClockwise - MaxCounterClockwise);
    }

    public override Part CreateDuplicate()
    {
        return new Stepper();
    }

    /// <summary>
    /// Stepper-specific text for each status; other cases, such as the master being offline, fall
    /// back to the base message.
    /// </summary>
    public override string GetEffectorStatusDescription()
    {
        switch (GetEffectorStatus())
        {
            case EffectorStatus.EffectorNotLive:
                return "This stepper is not live.";
            case EffectorStatus.DriverNotLive:
                return "This stepper's driver \"" + serialController.Name + "\" is not live.";
            case EffectorStatus.LiveAndDesynced:
                return "This stepper needs to be syncronized.";
            case EffectorStatus.LiveAndSynced:
                return "This stepper is live and synchronized.";
            default:
                return base.GetEffectorStatusDescription();
        }
    }

    public override string GetSignalDescription()
    {
        return "Steps";
    }

    /// <summary>
    /// The home lambda is passed instead of a value, so the hardware configuration reads home when
    /// it needs it. A follower with a leader has its range replaced by the processor's full
    /// post-processed range. Any wiring other than the two stepper types yields null.
    /// </summary>
    public override ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
    {
        System.Func<int> getHomeSignal = () => { return GetHomeSignal(); };
        int minSignal = MaxCounterClockwise;
        int maxSignal = MaxClockwise;
        if (postProcessorAsFollower != null
            && postProcessorAsFollower is EffectorRangeOffsetPostProcessor
            && postProcessorAsFollower.Leader != null)
        {
            Vector2Int followerRange = ((EffectorRangeOffsetPostProcessor)postProcessorAsFollower).GetFullPostProcessedRangeOfFollowerSignal();
            minSignal = followerRange.x;
            maxSignal = followerRange.y;
        }

        if (serializedMotorHardwareConfiguration is SerializedPinStepperHardwareConfiguration)
        {
            int pin0 = ((SerializedPinStepperHardwareConfiguration)serializedMotorHardwareConfiguration).Pin0;
            int pin1 = ((SerializedPinStepperHardwareConfiguration)serializedMotorHardwareConfiguration).Pin1;
            int pin2 = ((SerializedPinStepperHardwareConfiguration)serializedMotorHardwareConfiguration).Pin2;
            int pin3 = ((SerializedPinStepperHardwareConfiguration)serializedMotorHardwareConfiguration).Pin3;
            return new PinStepperHardwareConfiguration(pin0, pin1, pin2, pin3, minSignal, maxSignal, MaxSpeed, getHomeSignal);
        }

        if (serializedMotorHardwareConfiguration is SerializedStepDirStepperHardwareConfiguration)
        {
            int stepPin = ((SerializedStepDirStepperHardwareConfiguration)serializedMotorHardwareConfiguration).StepPin;
            int dirPin = ((SerializedStepDirStepperHardwareConfiguration)serializedMotorHardwareConfiguration).DirPin;
            bool clockwiseIsLow = ((SerializedStepDirStepperHardwareConfiguration)serializedMotorHardwareConfiguration).ClockwiseIsLow;
            return new StepDirStepperHardwareConfiguration(stepPin, dirPin, clockwiseIsLow, minSignal, maxSignal, MaxSpeed, getHomeSignal);
        }

        return null;
    }

    protected override bool AlwaysSynchronized()
    {
        return false;
    }

    /// <summary>
    /// On the change from unsynchronized to synchronized, the driver first targets home while
    /// ignoring parent drivers, and only then is the flag updated.
    /// </summary>
    public override void SetSynchronized(bool synchronized)
    {
        if(!this.synchronized && synchronized)
        {
            animatableDriver.ExpressTarget(((DirectMotorDriver)animatableDriver).GetHomeTargetIgnoringParentAnimatableDrivers());
        }

        base.SetSynchronized(synchronized);
    }

    public override int GetMinSignal()
    {
        return MaxCounterClockwise;
    }

    /// <summary>
    /// The part is taken offline and the UI told before the limit changes, so the new range applies
    /// the next time it goes live.
    /// </summary>
    public override void SetMinSignal(int signal)
    {
        SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(this, false));
        MaxCounterClockwise = signal;
    }

    public override int GetMaxSignal()
    {
        return MaxClockwise;
    }

    public override void SetMaxSignal(int signal)
    {
        SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(this, false));
        MaxClockwise = signal;
    }

    /// <summary>
    /// Home is the zero step position, so the limits are measured from it.
    /// </summary>
    public override int GetHomeSignal()
    {
        return 0;
    }

    public override int GetMaxSignalSliderSpeed()
    {
        return 100;
    }

    /// <summary>
    /// Home stays fixed at 0; calls only log an error.
    /// </summary>
    public override void SetHomeSignal(int signal)
    {
        Debug.LogError("Cannot set stepper home signal");
    }
}
