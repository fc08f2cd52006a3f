/*
 * Models a user-defined motor whose signal range and identifier string live in a
 * SerializedCustomMotorHardwareConfiguration held by the base Motor, while the home signal is kept
 * on the motor itself. The min and max setters clamp values to GetMaxMotorSignalRange and keep the
 * two bounds unequal. They then re-apply HomeSignal so it is re-clamped to the new bounds, and
 * rebuild the serial hardware configuration only when the stored value actually changed.
 * GenerateSerialHardwareConfiguration turns this state into a
 * CalveVan.CustomMotorHardwareConfiguration, using a post-processed range instead when the motor
 * follows an EffectorRangeOffsetPostProcessor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class CustomMotor : Motor
{
    /// <summary>
    /// Backing store for HomeSignal; unlike the range bounds it is not stored in the serialized
    /// hardware configuration.
    /// </summary>
    protected int _homeSignal;

    /// <summary>
    /// Skipped by Json.NET here because the value is persisted through the configuration's
    /// minSignal field.
    /// </summary>
    [JsonIgnore]
    public int MinimumSignal
    {
        get { return (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).minSignal; }
        set
        {
            // Clamps by magnitude, keeping the sign: if GetMaxMotorSignalRange returned 1000, then
            // 1200 becomes 1000 and -1200 becomes -1000.
            if (Mathf.Abs(value) > GetMaxMotorSignalRange())
            {
                if (value >= 0) value = GetMaxMotorSignalRange();
                else value = GetMaxMotorSignalRange() * -1;
            }
            // Minimum and maximum must differ, so a zero-width range is widened by one, inward at the
            // range's limit; this alone does not keep the minimum below the maximum.
            if (value == MaximumSignal) value = MaximumSignal > GetMaxMotorSignalRange() * -1 ? MaximumSignal - 1 : MaximumSignal + 1;

            bool different = (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).minSignal != value;
            (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).minSignal = value;
            // The self-assignment runs the HomeSignal setter again, so once initialized the home
            // is pulled into the new bounds; raising min to 600 with home 500 makes home 600.
            HomeSignal = HomeSignal;
            // Only a real change rebuilds the serial configuration, so assigning the current value
            // again does no refresh.
            if (different)
            {
                RefreshSerialHardwareConfiguration();
            }
        }
    }

    [JsonIgnore]
    public int MaximumSignal
    {
        get { return (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).maxSignal; }
        set
        {
            // Mirrors the MinimumSignal setter: the value is clamped to the allowed range and equal
            // bounds are pushed apart by one, inward at the range's limit.
            if (Mathf.Abs(value) > GetMaxMotorSignalRange())
            {
                if (value >= 0) value = GetMaxMotorSignalRange();
                else value = GetMaxMotorSignalRange() * -1;
            }
            // If GetMaxMotorSignalRange returned 1000 and min were 1000, a max of 1000 would
            // become 999; in all other cases an equal max becomes min + 1.
            if (value == MinimumSignal) value = MinimumSignal < GetMaxMotorSignalRange() ? MinimumSignal + 1 : MinimumSignal - 1;

            bool different = (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).maxSignal != value;
            (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).maxSignal = value;
            // As in MinimumSignal, this re-clamps the home; lowering max to 400 with home 500
            // gives a home of 400.
            HomeSignal = HomeSignal;
            if (different)
            {
                RefreshSerialHardwareConfiguration();
            }
        }
    }

    public int HomeSignal
    {
        get { return _homeSignal; }
        set
        {
            // InitAsNew assigns 500 here before calling base.InitAsNew; whenever initialized is
            // false, the value is stored with no clamping.
            if (!initialized)
            {
                _homeSignal = value;
                return;
            }

            // The value is clamped to this motor's own bounds first and only then to the global
            // signal range.
            if (value < MinimumSignal) value = MinimumSignal;
            if (value > MaximumSignal) value = MaximumSignal;
            if (Mathf.Abs(value) > GetMaxMotorSignalRange())
            {
                if (value >= 0) value = GetMaxMotorSignalRange();
                else value = GetMaxMotorSignalRange() * -1;
            }

            _homeSignal = value;
        }
    }
    /// <summary>
    /// Unlike the range setters, this setter rebuilds the serial configuration on every assignment,
    /// even when the identifier is unchanged.
    /// </summary>
    public string IdentifierString
    {
        get { return (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).identifier; }
        set
        {
            (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).identifier = value;
            RefreshSerialHardwareConfiguration();
        }
    }

    /// <summary>
    /// A new motor gets max speed 3000, range 0 to 1000, home 500 and the identifier "myMotor". The
    /// range fields are written directly, bypassing the clamping setters, before base.InitAsNew
    /// runs.
    /// </summary>
    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        serializedMotorHardwareConfiguration = new SerializedCustomMotorHardwareConfiguration();
        serializedMotorHardwareConfiguration.MaxSpeed = 3000;
        (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).minSignal = 0;
        (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).maxSignal = 1000;
        (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).identifier = "myMotor";
        HomeSignal = 500;
        hornRange = 360;
        hornClockwise = true;

        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<CustomMotorView>();

        if (Name == string.Empty)
            Name = "Custom Motor";

        base.AttachView(instantiatedView, arguments);
    }

    /// <summary>
    /// Returns 1000 for the default range of 0 to 1000.
    /// </summary>
    public override float GetSignalSizeDelta()
    {
        return MaximumSignal - MinimumSignal;
    }

    public override Part CreateDuplicate()
    {
        return new CustomMotor();
    }

    /// <summary>
    /// HomeSignal is not part of the serialized configuration, so it is copied explicitly after the
    /// base copy. On an initialized clone, the setter clamps it to whatever range the clone has at
    /// that point.
    /// </summary>
    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);
        (clone as CustomMotor).HomeSignal = HomeSignal;
    }

    public override string GetEffectorStatusDescription()
    {
        // Only these three statuses get custom text; any other status falls through to the base
        // description.
        switch (GetEffectorStatus())
        {
            case EffectorStatus.EffectorNotLive: return "This motor is not live.";
            case EffectorStatus.DriverNotLive: return "This motor's driver \"" + serialController.Name + "\" is not live.";
            case EffectorStatus.LiveAndSynced: return "This motor is live.";
        }

        return base.GetEffectorStatusDescription();
    }

    public override void SetLive(bool live)
    {
        base.SetLive(live);
        // Going live also marks the motor as synchronized, and going offline clears that flag.
        synchronized = this.live;
    }

    public override string GetSignalDescription()
    {
        return "Signal";
    }

    public override CalveVan.ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
    {
        int currentMinSignal = MinimumSignal;
        int currentMaxSignal = MaximumSignal;

        // we override the min and max signal with the proper range if we are a follower of a range offset post processor
        if (postProcessorAsFollower != null
            && postProcessorAsFollower is EffectorRangeOffsetPostProcessor
            && postProcessorAsFollower.Leader != null)
        {
            // The follower range's x becomes the minimum and y the maximum for everything below,
            // including the starting position.
            Vector2Int rangeOfFollower = (postProcessorAsFollower as EffectorRangeOffsetPostProcessor).GetFullPostProcessedRangeOfFollowerSignal();

            currentMinSignal = rangeOfFollower.x;
            currentMaxSignal = rangeOfFollower.y;
        }

        // The starting position is deferred as a Func, so the target is read when the Func runs,
        // not now. The movement fraction is lerped between the bounds and rounded; 0.25 over 0 to
        // 1000 gives 250. When overrideStartingTarget is supplied, it replaces the driver's
        // current target.
        System.Func<int> defaultPosFunc = () =>
        {
            return overrideStartingTarget == null ?
                Mathf.RoundToInt(Mathf.Lerp(currentMinSignal, currentMaxSignal, ((GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement))) :
                Mathf.RoundToInt(Mathf.Lerp(currentMinSignal, currentMaxSignal, (overrideStartingTarget as MovementDriverTarget).targetMovement));
        };


        return new CalveVan.CustomMotorHardwareConfiguration(IdentifierString, currentMinSignal, currentMaxSignal, MaxSpeed, defaultPosFunc);
    }

    protected override bool AlwaysSynchronized()
    {
        return true;
    }

    public override int GetMinSignal()
    {
        return MinimumSignal;
    }

    public override void SetMinSignal(int signal)
    {
        MinimumSignal = signal;
    }

    public override int GetMaxSignal()
    {
        return MaximumSignal;
    }

    public override void SetMaxSignal(int signal)
    {
        MaximumSignal = signal;
    }

    public override int GetHomeSignal()
    {
        return HomeSignal;
    }

    public override void SetHomeSignal(int signal)
    {
        HomeSignal = signal;
    }

    public override int GetMaxSignalSliderSpeed()
    {
        return 100;
    }
}
