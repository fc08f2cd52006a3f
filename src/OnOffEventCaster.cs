/*
 * Defines an event caster that switches between on and off, with onAtHome as its resting state. It
 * supplies the on/off animation track, hardware configuration, view component and live control map
 * for that type.
 */
using CalveVan;
using Newtonsoft.Json;
using System;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Newtonsoft.Json.Converters;

public class OnOffEventCaster : EventCaster
{
    /// <summary>
    /// The home on/off state. EventCasterAnimatableDriver.GetHomeTarget reads it, and InitAsNew
    /// sets it to false.
    /// </summary>
    public bool onAtHome;

    public override BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        return new OnOffAnimationTrack(this, parentClip);
    }

    public override ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
    {
        // The lambda reads the starting state only when the configuration calls it. It uses the
        // override target when one is given, and otherwise the driver's current target; either way
        // it must be an OnOffDriverTarget.
        return new OnOffEventCasterHardwareConfiguration(userSetIdentifier, hardwarePin, () => (overrideStartingTarget == null) ? (animatableDriver.GetCurrentTarget() as OnOffDriverTarget).on : (overrideStartingTarget as OnOffDriverTarget).on);
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<OnOffEventCasterView>();

        if (Name == String.Empty)
        {
            Name = "On Off Event";
        }

        base.AttachView(instantiatedView, arguments);
    }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        // New casters start off at home.
        onAtHome = false;
    }

    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);
        (clone as OnOffEventCaster).onAtHome = onAtHome;
    }

    public override Part CreateDuplicate()
    {
        return new OnOffEventCaster();
    }

    public override ILiveControlMap CreateNewControlMap()
    {
        ControlMap_OnOff controlMap = new ControlMap_OnOff();
        controlMap.InitAsNew(this);

        return controlMap;
    }
}
