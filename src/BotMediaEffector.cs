/*
 * Base for media effectors that play on the animation timeline and can also be mirrored to a
 * serial hardware controller. Enabling hardware playback finds or creates a controller and
 * registers this object in that controller's metadata. Going live then adds a serial effector,
 * built from an I2S audio configuration or a pin trigger configuration. The serialController
 * reference, the live flag and serialEffector are shared state that these methods keep in step:
 * SetLive creates the serial effector when going live and destroys it when leaving. Live can only
 * turn on once a controller is set and no registered effector collides. Subclasses supply the
 * actual playback through the abstract members.
 */
using CalveVan;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public abstract class BotMediaEffector : IHardwareEffector, IAnimatable
{
    /// <summary>
    /// Set by subclasses. It is not serialized, so a restored instance must recreate it before use.
    /// </summary>
    [JsonIgnore] public BotMediaAnimatableDriver botMediaAnimatableDriver { get; protected set; } = null;

    /// <summary>
    /// Both flags are serialized. playOnHardware gates the hardware work in InitAsRestored,
    /// AssociatedDriverIsI2SAudio and GetEffectorStatus, while liveOnLaunch only matters on
    /// restore, where it asks to go live if no collision blocks it.
    /// </summary>
    [JsonProperty] public bool playOnHardware = false;
    [JsonProperty] public bool liveOnLaunch = false;

    // Serial Effector
    [JsonProperty]
    public int? HardwarePin
    {
        get => hardwarePin;
        // Clamps non-null values into 0 to 254; for example -5 becomes 0 and 300 becomes 254. Null
        // passes through unchanged and leaves Pins empty.
        set
        {
            if (value != null)
            {
                if(value < 0)
                {
                    value = 0;
                }
                if(value >= 255)
                {
                    value = 254;
                }
            }
            if (hardwarePin != value)
                hardwarePin = value;
        }
    }
    /// <summary>
    /// Serialized backing field, defaulting to pin 0; GenerateSerialHardwareConfiguration reads it
    /// directly for the trigger configuration.
    /// </summary>
    [JsonProperty] protected int? hardwarePin = 0;
    [JsonProperty] public bool fireIsHigh = true;
    /// <summary>
    /// Builds a fresh list on each read, holding zero or one pin; other effectors test it in
    /// CollidesWithEffector.
    /// </summary>
    [JsonIgnore] public List<int> Pins => HardwarePin == null ? new List<int>() : new List<int>() { (int)HardwarePin };
    /// <summary>
    /// Also returned as the serial identifier, so two effectors with the same text always collide.
    /// </summary>
    [JsonProperty] public string userSetIdentifier = "myMedia";
    [JsonIgnore] public string lastOnFileHash = string.Empty;
    [JsonIgnore] public long lengthInMS { get; protected set; } = 0;

    /// <summary>
    /// While hasError is true, the video driver's express, stop and play-status methods return
    /// without acting.
    /// </summary>
    [JsonIgnore] public bool hasError = false;
    [JsonIgnore] public string errorString = "";

    [JsonIgnore] public CalveVan.SerialController serialController { get; protected set; } = null;
    [JsonIgnore] protected CalveVan.ISerialEffector serialEffector = null;
    [JsonIgnore] public bool live { get; protected set; } = false;

    /// <summary>
    /// Most recent SD status reported for I2S audio. It stays null until first set, and
    /// GetI2SExportedAudioStatus treats null as waiting.
    /// </summary>
    [JsonIgnore] private I2SExportedAudioStatus? lastStatus = null;

    [JsonProperty] public MediaPath mediaPath;
    [JsonIgnore] public abstract IMediaProvider MediaProvider { get; }

    public abstract long GetPlaybackTimeFromStart();
    public abstract void Pause();
    public abstract void Play();
    public abstract void SetPlaybackOffsetFromStart(long offset);
    public abstract AudioSource GetAudioSource();
    public abstract bool IsPlaying();
    public abstract void Destroy();
    public abstract void UpdateClipVolumeFromMasterVolume(float volume);

    public BotMediaEffector(MediaPath path)
    {
        this.mediaPath = path;
    }

    public BotMediaEffector() { }

    /// <summary>
    /// Runs after deserialization. serialEffector is reset because it is not serialized. live is
    /// forced false before the SetLive call because SetLive only acts on a change from not live to
    /// live.
    /// </summary>
    public virtual void InitAsRestored()
    {
        serialEffector = null;
        if (playOnHardware)
        {
            // The controller must be found and registered before SetLive, which returns early
            // while serialController is null.
            serialController = SerialCommsManager.Instance.GetControllerForHardwareEffector(this);
            RegisterWithSerialController(serialController);
            live = false;

            if (CouldGoLive() && liveOnLaunch)
            {
                SetLive(true);
            }
        }
    }

    public BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        return new MediaAnimationTrack(this, parentClip);
    }

    public ISerialEffector GetSerialEffector()
    {
        return serialEffector;
    }

    /// <summary>
    /// Deregistering first keeps this effector in at most one controller's metadata. It also tears
    /// down any serial effector on the old controller before the reference is replaced.
    /// </summary>
    public void RegisterWithSerialController(SerialController controller)
    {
        DeregisterWithSerialController();

        serialController = controller;
        SerialCommsManager.Instance.GetMetaDataForController(controller).AddEffector(this);
    }

    /// <summary>
    /// If the controller's metadata is gone, only the reference is dropped and SetLive is skipped.
    /// Otherwise going not live removes the serial effector, then this object is removed from the
    /// metadata; serialController itself stays set on this path.
    /// </summary>
    public void DeregisterWithSerialController()
    {
        if (serialController == null)
        {
            return;
        }
        if (SerialCommsManager.Instance.GetMetaDataForController(serialController) == null)
        {
            serialController = null;
            return;
        }

        SetLive(false);

        SerialCommsManager.Instance.GetMetaDataForController(serialController).RemoveEffector(this);
        // Catches a serial effector that SetLive(false) did not remove, such as one created
        // through CreateSerialEffector without going live.
        if (serialEffector != null && serialController.GetAllEffectors().Contains(serialEffector))
        {
            DestroyCurrentSerialEffector();
        }
    }

    /// <summary>
    /// Checked in order: the same instance never collides, and a matching identifier always does. A
    /// shared pin collides only when this effector is not I2S audio. A null HardwarePin skips the
    /// pin test.
    /// </summary>
    public bool CollidesWithEffector(IHardwareEffector otherEffector)
    {
        // Looked up lazily so that AssociatedDriverIsI2SAudio below can inspect this controller's
        // metadata.
        if (serialController == null)
        {
            serialController = SerialCommsManager.Instance.GetControllerForHardwareEffector(this);
        }

        if (otherEffector == this) { return false; }

        if (otherEffector.GetSerialIdentifier() == GetSerialIdentifier()) { return true; }

        if (!AssociatedDriverIsI2SAudio())
        {
            if (HardwarePin.HasValue && otherEffector.Pins.Contains(HardwarePin.Value))
            {
                return true;
            }
        }

        return false;
    }

    public string GetSerialIdentifier()
    {
        return this.userSetIdentifier;
    }

    /// <summary>
    /// Does nothing when already enabled. It looks for the controller assigned to this effector and
    /// otherwise asks for a default one. The local variable shadows the property, which is only
    /// assigned inside RegisterWithSerialController.
    /// </summary>
    public void EnablePlayOnHardware()
    {
        if(playOnHardware) { return; }

        playOnHardware = true;

        // ok let's go hunting for a controller
        SerialController serialController = SerialCommsManager.Instance.GetControllerForHardwareEffector(this);

        if (serialController == null)
        {
            // guess we'll have to edit one!
            serialController = SerialCommsManager.Instance.GetDefaultControllerForHardwareEffector(this, true);
        }

        RegisterWithSerialController(serialController);
    }

    /// <summary>
    /// Does nothing when already disabled. Deregistering also takes the effector out of live.
    /// </summary>
    public void DisablePlayOnHardware()
    {
        if (!playOnHardware) { return; }

        playOnHardware = false;

        DeregisterWithSerialController();
    }

    /// <summary>
    /// Only transitions act. False to true builds the serial effector if CouldGoLive allows it,
    /// true to false destroys it, and repeating the current state does nothing. For I2S audio the
    /// stored status is reset to waiting before the effector starts, so an earlier SD result is not
    /// reported for the new session.
    /// </summary>
    public void SetLive(bool live)
    {
        if (serialController == null)
        {
            return;
        }

        if (!this.live && live)
        {
            if (CouldGoLive())
            {
                this.live = true;

                if (AssociatedDriverIsI2SAudio())
                {
                    lastStatus = I2SExportedAudioStatus.WaitingForSDStatus;
                }

                CreateSerialEffector();
            }
        }
        else if (this.live && !live)
        {
            if (serialEffector != null)
            {
                DestroyCurrentSerialEffector();
            }
            this.live = false;
        }
    }

    /// <summary>
    /// Replaces any existing serial effector, so this object owns at most one on the controller,
    /// then starts the new one. Needs serialController set, which SetLive checks before calling
    /// here.
    /// </summary>
    public void CreateSerialEffector()
    {
        if (serialEffector != null)
        {
            DestroyCurrentSerialEffector();
        }

        serialEffector = serialController.AddEffector(GenerateSerialHardwareConfiguration());
        serialEffector.Start();
    }

    /// <summary>
    /// An I2S audio controller gets an audio configuration keyed by identifier and file hash. Any
    /// other controller gets a trigger on hardwarePin using fireIsHigh.
    /// </summary>
    public ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
    {
        if (AssociatedDriverIsI2SAudio())
        {
            return new AudioEffectorHardwareConfiguration(userSetIdentifier, lastOnFileHash, this);
        }
        else
        {
            return new TriggerEventCasterHardwareConfiguration(userSetIdentifier, hardwarePin, fireIsHigh);
        }
    }

    /// <summary>
    /// True only when hardware playback is on, a controller is set, and its shared API metadata
    /// exists and reports the is2Audio keyframe type; each failed step returns false.
    /// </summary>
    public bool AssociatedDriverIsI2SAudio()
    {
        if (!playOnHardware) { return false; }
        if (serialController == null) { return false; }
        if (SerialCommsManager.Instance.GetMetaDataForController(serialController).communicationTypeMetaData.sharedSerialAPIMetadata == null) { return false; }
        if (SerialCommsManager.Instance.GetMetaDataForController(serialController).communicationTypeMetaData.sharedSerialAPIMetadata.audioKeyframeType != SharedCalveVanAPIMetaData.AudioKeyframeType.is2Audio) { return false; }
        return true;
    }

    /// <summary>
    /// Expects both serialController and serialEffector to be set; every caller in this class
    /// checks serialEffector first.
    /// </summary>
    public void DestroyCurrentSerialEffector()
    {
        serialController.RemoveEffector(serialEffector);
        serialEffector = null;
    }

    /// <summary>
    /// Blocks going live when any effector registered on the same controller reports a collision
    /// with this one. This effector is in that list after registering, but CollidesWithEffector
    /// returns false for the same instance, so it never blocks itself.
    /// </summary>
    public bool CouldGoLive()
    {
        if (serialController == null)
        {
            return false;
        }

        SerialControllerMetaData metaDataForController = SerialCommsManager.Instance.GetMetaDataForController(serialController);

        foreach (IHardwareEffector effector in metaDataForController.Effectors)
        {
            if (effector.CollidesWithEffector(this)) { return false; }
        }

        return true;
    }

    /// <summary>
    /// Checks run in priority order and the first failure wins: hardware playback off, then the
    /// serial manager not live, then this controller autoconnect-disabled or not connected, then
    /// this effector not live. Only when all pass is the result LiveAndSynced.
    /// </summary>
    public virtual EffectorStatus GetEffectorStatus()
    {
        if (!playOnHardware)
        {
            return EffectorStatus.EffectorNotLive;
        }
        if (!SerialCommsManager.Instance.live)
        {
            return EffectorStatus.MasterNotLive;
        }
        else if (SerialCommsManager.Instance.GetMetaDataForController(serialController).AutoconnectDisabled ||
            SerialCommsManager.Instance.GetMetaDataForController(serialController).Status != SerialControllerStatus.Connected)
        {
            return EffectorStatus.DriverNotLive;
        }
        if (!live)
        {
            return EffectorStatus.EffectorNotLive;
        }

        return EffectorStatus.LiveAndSynced;
    }

    public string GetName() => mediaPath.GetName(false);

    public IAnimatableDriver GetAnimatableDriver()
    {
        return botMediaAnimatableDriver;
    }

    /// <summary>
    /// Media has no movement rate limit and no live control map, so this and CreateNewControlMap
    /// return null.
    /// </summary>
    public float? GetMaxNormalizedMovementPerSecond()
    {
        return null;
    }

    public ILiveControlMap CreateNewControlMap()
    {
        return null;
    }


    /// <summary>
    /// Stores the status reported for the SD audio file and raises a UI event so status displays
    /// refresh.
    /// </summary>
    public void UpdateI2SExportedAudioStatus(I2SExportedAudioStatus status)
    {
        lastStatus = status;
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_MediaEffectorStatusUpdated(this));
    }

    /// <summary>
    /// Connection and live checks are made fresh on each call and take priority over the stored
    /// status. A non-I2S driver logs a warning and reports waiting.
    /// </summary>
    public I2SExportedAudioStatus GetI2SExportedAudioStatus()
    {
        if (!AssociatedDriverIsI2SAudio())
        {
            Utils.Log("Can't get exported status on a driver that is not i2s audio", LogLevel.Warning);
            return I2SExportedAudioStatus.WaitingForSDStatus;
        }

        if(!serialController.IsLive || !serialController.IsPortOpen || !serialController.IsHandshake)
        {
            return I2SExportedAudioStatus.DriverNotConnected;
        }

        if (!live)
        {
            return I2SExportedAudioStatus.AudioNotLive;
        }
        if (lastStatus == null)
        {
            lastStatus = I2SExportedAudioStatus.WaitingForSDStatus;
        }

        // A hash mismatch is narrowed to NoLocalFile when the local media is not valid, since
        // nothing local exists to compare. The narrowed value is stored, so later calls keep it
        // until a new status is reported.
        if(lastStatus == I2SExportedAudioStatus.NoHashMatchOnSD)
        {
            if (!MediaProvider.MediaIsValid(mediaPath).isValid)
            {
                lastStatus = I2SExportedAudioStatus.NoLocalFile;
            }
        }      

        return (I2SExportedAudioStatus)lastStatus;
    }
}
