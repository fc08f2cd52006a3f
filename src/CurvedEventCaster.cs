/*
 * Drives a single normalised movement value, which is sent to hardware on one pin with a speed
 * cap. The setters clamp their inputs: home movement to 0..1, the jog multiplier to 0.01..1, and
 * max speed to a positive value. Any change to max speed rebuilds the serial hardware
 * configuration. That configuration reads the starting movement through a delegate, so it picks up
 * the driver's target at the moment it is asked.
 */
using CalveVan;
using JalveVio.Bottango.Articulation;
using UnityEngine;

/// <summary>
/// The event caster's base functionality, linking up details around things like setting pins and speed.
/// </summary>
public class CurvedEventCaster : EventCaster
{
    /// <summary>
    /// JogSpeedMultiplier's setter clamps this field; the initial 0.5 already lies inside that
    /// range.
    /// </summary>
    private float jogSpeedMultiplier = 0.5f;
    private float _homeMovement = 0;
    public float HomeMovement
    {
        get
        {
            return _homeMovement;
        }
        set
        {
            float clampedValue = Mathf.Clamp(value, 0.0f, 1f);
            _homeMovement = clampedValue;
        }
    }

    private float _maxNormalizedSpeed;
    public float MaxNormalizedSpeed
    {
        get
        {
            return _maxNormalizedSpeed;
        }
        set
        {
            // Zero or negative speeds become 0.001 so the cap stays positive; for example -2 is
            // stored as 0.001.
            if (value <= 0f)
            {
                value = 0.001f;
            }

            _maxNormalizedSpeed = value;
            // Every assignment refreshes the hardware configuration, including the ones made in
            // InitAsNew and DeepCopyFieldsOntoPart.
            RefreshSerialHardwareConfiguration();
        }
    }

    public float JogSpeedMultiplier
    {
        get
        {
            return jogSpeedMultiplier;
        }
        set
        {
            var clampedValue = Mathf.Clamp(value, 0.01f, 1f);
            jogSpeedMultiplier = clampedValue;
        }
    }


    public override BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        return new MovementAnimationTrack(this, parentClip, false);
    }

    public override ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
    {
        // Both the driver's target and any override are read as MovementDriverTarget, so they are
        // expected to be of that type.
        return new CurvedEventCasterHardwareConfiguration(userSetIdentifier, 
            MaxNormalizedSpeed, 
            hardwarePin,
            ()=> overrideStartingTarget == null ? 
                (animatableDriver.GetCurrentTarget() as MovementDriverTarget).targetMovement
                : (overrideStartingTarget as MovementDriverTarget).targetMovement
            );
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        //we can't pass data in through the constructor as part creation involves json serialization
        this.partView = instantiatedView.AddComponent<CurvedEventCasterView>();

        if (Name == string.Empty)
        {
            Name = "Curved Event";
        }
        base.AttachView(instantiatedView, arguments);
    }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        // This runs after base.InitAsNew, which for event casters creates the animatable driver.
        MaxNormalizedSpeed = 1;
        HomeMovement = 0;
    }

    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        // The base copy runs first. The assignments that follow go through the clone's setters, so
        // the same clamps apply and the clone refreshes its own hardware configuration.
        base.DeepCopyFieldsOntoPart(clone, rename);
        (clone as CurvedEventCaster).MaxNormalizedSpeed = MaxNormalizedSpeed;
        (clone as CurvedEventCaster).HomeMovement = HomeMovement;
    }

    public override Part CreateDuplicate()
    {
        return new CurvedEventCaster();
    }

    public override float? GetMaxNormalizedMovementPerSecond()
    {
        return MaxNormalizedSpeed;
    }

    public override ILiveControlMap CreateNewControlMap()
    {
        ILiveControlMap movementMap = new ControlMap_Movement();
        movementMap.InitAsNew(this);
        return movementMap;
    }
}
