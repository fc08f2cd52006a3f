/*
 * Base for event parts that drive at most one hardware pin and own an EventCasterAnimatableDriver.
 * The pin setter clamps to 0..254 and rebuilds the serial hardware configuration only when the
 * value actually changes. The driver is created for new parts and for restored parts that lack
 * one. Copies share the identifier and are registered with the same serial controller's metadata.
 */
using CalveVan;
using Newtonsoft.Json;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using JalveVio.Bottango;

/// <summary>
/// The base class used for all event casters in Bottango.
/// </summary>
public abstract class EventCaster : EffectorPart
{
    [Newtonsoft.Json.JsonIgnore]
    public override List<int> Pins
    {
        // An unset pin yields an empty list; a set pin yields a single entry.
        get
        {
            if (hardwarePin == null)
            {
                return new List<int> { };
            }

            return new List<int> { (int)hardwarePin };
        }
    }

    protected int? hardwarePin;
    public int? HardwarePin
    {
        get
        {
            return hardwarePin;
        }
        set
        {
            // Null clears the pin without clamping. Other values are clamped, so -3 becomes 0 and
            // 300 becomes 254.
            if (value != null)
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (value >= 255)
                {
                    value = 255 - 1; //reserve 255
                }
            }

            // Skipping unchanged values avoids a refresh when the same pin is assigned again.
            if (hardwarePin != value)
            {
                hardwarePin = value;
                RefreshSerialHardwareConfiguration();
            }
        }
    }

    /// <summary>
    /// Subclasses pass this as the identifier when they build their hardware configurations.
    /// </summary>
    public string userSetIdentifier = "myEvent";

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        animatableDriver = new EventCasterAnimatableDriver(this);
    }

    public override void InitAsRestored()
    {
        base.InitAsRestored();
        // A restored part keeps any driver it already has; a new one is created only when it is
        // missing.
        if(animatableDriver == null)
        {
            animatableDriver = new EventCasterAnimatableDriver(this);
        }
    }

    /// <summary>
    /// Event casters never hold child parts.
    /// </summary>
    public override bool CanBeParent()
    {
        return false;
    }

    public override string GetEffectorStatusDescription()
    {
        switch (GetEffectorStatus()) 
        {
            case EffectorStatus.EffectorNotLive:
                return "This custom event is not live.";
            case EffectorStatus.DriverNotLive:
                return "This custom event's driver \"" + serialController.Name + "\" is not live.";
            case EffectorStatus.LiveAndSynced:
                return "This custom event is live.";
            default:
                return base.GetEffectorStatusDescription();
        }
    }

    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);
        (clone as EventCaster).userSetIdentifier = userSetIdentifier;
        SerialCommsManager.Instance.GetMetaDataForController(serialController).AddEffector(clone as EffectorPart);
    }
}
