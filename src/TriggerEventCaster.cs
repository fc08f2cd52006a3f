/*
 * Defines an event caster that fires a trigger. It supplies the trigger animation track, a
 * hardware configuration built from its identifier, pin and fireIsHigh, its view component and a
 * trigger control map.
 */
using CalveVan;
using Newtonsoft.Json;
using System;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class TriggerEventCaster : EventCaster
{
    /// <summary>
    /// Starts as true and is passed straight into the hardware configuration.
    /// </summary>
    public bool fireIsHigh = true;

    public override BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        return new TriggerAnimationTrack(this, parentClip);
    }

    public override ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
    {
        return new TriggerEventCasterHardwareConfiguration(userSetIdentifier, hardwarePin, fireIsHigh);
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        // The view component is added before base.AttachView runs, and a default name is given
        // only when none is set.
        partView = instantiatedView.AddComponent<TriggerEventCasterView>();

        if (Name == String.Empty)
        {
            Name = "Trigger Event";
        }

        base.AttachView(instantiatedView, arguments);
    }

    public override Part CreateDuplicate()
    {
        return new TriggerEventCaster();
    }

    public override ILiveControlMap CreateNewControlMap()
    {
        ControlMap_Trigger controlMap = new ControlMap_Trigger();
        controlMap.InitAsNew(this);

        return controlMap;
    }
}
