/*
 * Ties an animatable part to a physical output on a serial controller and tracks whether that
 * output is live. A part registers with one controller through SerialCommsManager metadata, and
 * that metadata's effector list is what collision checks scan. Going live first rejects any
 * registered effector that shares this part's serial identifier or a pin. It then builds an
 * ISerialEffector from the subclass's GenerateSerialHardwareConfiguration and starts it; going
 * offline removes that serial effector again. Setting changes reach hardware through
 * RefreshSerialHardwareConfiguration, and closed-loop parts also tell the control schemes that
 * monitor them whenever their live state flips.
 */
using CalveVan;
using Newtonsoft.Json;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango;

public abstract class EffectorPart : Part, IHardwareEffector, IAnimatable
{
    /// <summary>
    /// Outcome of a go-live check; collidedEffector is only filled by the two-argument constructor,
    /// which GetCouldGoLiveResult uses for a collision.
    /// </summary>
    public class CouldGoLiveResult
    {
        public enum Result
        {
            CouldGoLive,
            OtherEffectorCollision,
            SelfCollision
        }

        public Result result;
        public IHardwareEffector collidedEffector;

        public CouldGoLiveResult(Result result)
        {
            this.result = result;
        }

        public CouldGoLiveResult(Result result, IHardwareEffector collidedEffector)
        {
            this.result = result;
            this.collidedEffector = collidedEffector;
        }
    }

    /// <summary>
    /// Read by InitAsRestored: a restored part goes live only when this is set and the collision
    /// check passes.
    /// </summary>
    public bool liveOnLaunch = false;

    [JsonIgnore]
    public SerialController serialController;
    [JsonIgnore]
    protected ISerialEffector serialEffector;
    [JsonIgnore]
    protected IAnimatableDriver animatableDriver;
    [JsonIgnore]
    public bool live { get; protected set; } = false;

    /// <summary>
    /// A part can lead several post processors but follow at most one; the follower slot can change
    /// the signal range that Stepper sends to hardware.
    /// </summary>
    public List<IMovementPostProcessor> postProcessorsAsLeader = new List<IMovementPostProcessor>();
    public IMovementPostProcessor postProcessorAsFollower = null;

    /// <summary>
    /// While true, RefreshSerialHardwareConfiguration returns at once, so a batch of setting
    /// changes does not push a new configuration and command for each one.
    /// </summary>
    [JsonIgnore]
    public bool blockRefreshHardwareConfiguration = false;

    /// <summary>
    /// Duplicates are ignored, so adding the same processor twice leaves one entry.
    /// </summary>
    public void AddPostProcessorAsLeader(IMovementPostProcessor postProcessor)
    {
        if (!postProcessorsAsLeader.Contains(postProcessor))
        {
            postProcessorsAsLeader.Add(postProcessor);
        }
    }

    public void RemovePostProcessorAsLeader(IMovementPostProcessor postProcessor)
    {
        if (postProcessorsAsLeader.Contains(postProcessor))
        {
            postProcessorsAsLeader.Remove(postProcessor);
        }
    }

    public void SetPostProcessorAsFollower(IMovementPostProcessor postProcessor)
    {
        postProcessorAsFollower = postProcessor;
    }

    /// <summary>
    /// Clears the slot only if the given processor is the one held, so a stale remove cannot drop a
    /// newer follower.
    /// </summary>
    public void RemovePostProcessorAsFollower(IMovementPostProcessor postProcessor)
    {
        if (postProcessorAsFollower == postProcessor)
        {
            postProcessorAsFollower = null;
        }
    }

    [JsonIgnore]
    public abstract List<int> Pins { get; }
    public abstract BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip);
    public abstract ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null);
    public abstract ILiveControlMap CreateNewControlMap();


    /// <summary>
    /// Takes the part offline before unregistering, which removes any live serial effector. The
    /// later check catches a serial effector the controller still holds while the part is not live.
    /// With no controller assigned it does nothing.
    /// </summary>
    public virtual void DeregisterWithSerialController()
    {
        if (this.serialController == null) { return; }
        SetLive(false);
        SerialCommsManager.Instance.GetMetaDataForController(this.serialController).RemoveEffector(this);
        if (this.serialEffector != null && serialController.GetAllEffectors().Contains(serialEffector))
        {
            DestroyCurrentSerialEffector();
        }
    }

    /// <summary>
    /// Deregistering first keeps a part in only one controller's metadata, so it never collides
    /// with itself on an old controller.
    /// </summary>
    public virtual void RegisterWithSerialController(SerialController controller)
    {
        DeregisterWithSerialController();
        this.serialController = controller;
        SerialCommsManager.Instance.GetMetaDataForController(controller).AddEffector(this);
    }

    /// <summary>
    /// Needs serialController to be set. Any earlier serial effector is removed first, so the
    /// controller never holds two for this part.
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
    /// Acts only on a real transition; calling it with the current state does nothing.
    /// </summary>
    public virtual void SetLive(bool live)
    {
        bool goneLive = (!this.live && live);
        bool goneOffline = (this.live && !live);

        if (goneLive)
        {
            // A failed collision check leaves the part offline without any error.
            if (!CouldGoLive())
            {
                return;
            }
            // live is set before the closed-loop update so that control schemes reacting to the
            // change already see the new state.
            this.live = true;

            if (IsClosedLoop())
            {
                UpdateClosedLoopSchemeOnLiveChanged();
            }

            CreateSerialEffector();
        }
        else if (goneOffline)
        {
            // Offline order is the mirror image: the hardware output is removed first, then the
            // flag is cleared and the schemes are told.
            if (serialEffector != null)
            {
                DestroyCurrentSerialEffector();
            }
            this.live = false;

            if (IsClosedLoop())
            {
                UpdateClosedLoopSchemeOnLiveChanged();
            }
        }
    }

    /// <summary>
    /// Scans every binding of every control scheme for a closed-loop input provider that monitors
    /// this part. A scheme that matches gets HandleDeviceStateChange once, however many of its
    /// bindings match, because the breaks stop at the first hit.
    /// </summary>
    private void UpdateClosedLoopSchemeOnLiveChanged()
    {
        foreach (ControlScheme scheme in ControlSchemeManager.Instance.controlSchemes)
        {
            bool isUsedControlScheme = false;

            foreach (ILiveControlMap liveControlMap in scheme.GetControlMaps())
            {
                foreach (int index in liveControlMap.GetAllBindingIndexes(true))
                {
                    if (liveControlMap.GetInputProviderAtBindingIndex(index) is ControlMapInputProvider_ClosedLoopEffector
                        && ((ControlMapInputProvider_ClosedLoopEffector)liveControlMap.GetInputProviderAtBindingIndex(index)).effectorToMonitor == this)
                    {
                        isUsedControlScheme = true;
                        break;
                    }
                }
                if (isUsedControlScheme)
                {
                    break;
                }
            }

            if (isUsedControlScheme)
            {
                scheme.HandleDeviceStateChange();
            }
        }
    }

    public virtual bool CouldGoLive()
    {
        return GetCouldGoLiveResult().result == EffectorPart.CouldGoLiveResult.Result.CouldGoLive;
    }

    /// <summary>
    /// The metadata list includes this part itself, but CollidesWithEffector returns false for
    /// self, so only other effectors can block. The first collider found is reported.
    /// </summary>
    public virtual EffectorPart.CouldGoLiveResult GetCouldGoLiveResult()
    {
        foreach (IHardwareEffector otherEffector in SerialCommsManager.Instance.GetMetaDataForController(serialController).Effectors)
        {
            if (otherEffector.CollidesWithEffector(this))
            {
                return new EffectorPart.CouldGoLiveResult(EffectorPart.CouldGoLiveResult.Result.OtherEffectorCollision, otherEffector);
            }
        }
        return new EffectorPart.CouldGoLiveResult(EffectorPart.CouldGoLiveResult.Result.CouldGoLive);
    }

    protected virtual void DestroyCurrentSerialEffector()
    {
        if (this.serialEffector != null)
        {
            serialController.RemoveEffector(this.serialEffector);
            this.serialEffector = null;
        }
    }

    public ISerialEffector GetSerialEffector()
    {
        return serialEffector;
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return this.animatableDriver;
    }

    /// <summary>
    /// Two effectors collide when they are distinct and either produce the same serial identifier
    /// or share at least one pin. For example, pins [2,3] and [3,4] collide on pin 3.
    /// </summary>
    public virtual bool CollidesWithEffector(IHardwareEffector otherEffector)
    {
        if (otherEffector == this)
        {
            return false;
        }

        if (otherEffector.GetSerialIdentifier() == GetSerialIdentifier())
        {
            return true;
        }

        if (CollidesWithPins(otherEffector))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Compares every pin of the other effector against this part's Pins list.
    /// </summary>
    protected virtual bool CollidesWithPins(IHardwareEffector otherEffector)
    {
        foreach (int pin in otherEffector.Pins)
        {
            if (this.Pins.Contains(pin))
            {
                return true;
            }
        }

        return false;   
    }

    public override void InitAsNew(UnityEngine.Vector3 startingHomeLocalPos, UnityEngine.Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);

        // A new part is placed on the default controller that SerialCommsManager chooses for it.
        this.RegisterWithSerialController(SerialCommsManager.Instance.GetDefaultControllerForHardwareEffector(this, true));
    }

    public override void InitAsRestored()
    {
        // The stale serial effector is dropped before registering, so the deregistration inside
        // RegisterWithSerialController has nothing to remove. live is then forced false so that
        // SetLive(true) below counts as a real transition.
        this.serialEffector = null;
        this.serialController = SerialCommsManager.Instance.GetControllerForHardwareEffector(this);
        this.RegisterWithSerialController(serialController);
        this.live = false;

        if (this.CouldGoLive() && liveOnLaunch)
        {
            SetLive(true);
        }

        // The base restore runs last, after the part may already have gone live.
        base.InitAsRestored();
    }

    /// <summary>
    /// A live part reports its running configuration; otherwise a fresh configuration is built from
    /// the current settings, so the identifier follows unsaved edits while the part is offline.
    /// </summary>
    public string GetSerialIdentifier()
    {
        if (this.GetSerialEffector() != null)
        {
            return this.GetSerialEffector().HardwareConfiguration.GetIdentifier();
        }

        return this.GenerateSerialHardwareConfiguration().GetIdentifier();
    }

    public virtual void RefreshSerialHardwareConfiguration()
    {
        // Only a part with a controller and a serial effector pushes changes. The running effector
        // gets the new configuration, and the controller queues a priority command that carries
        // its signal bounds.
        if(blockRefreshHardwareConfiguration) { return; }

        if (this.serialController != null && serialEffector != null)
        {
            ISerialHardwareConfiguration generatedConfigurationForEffector = GenerateSerialHardwareConfiguration();                
            serialEffector.UpdateHardwareConfiguration(generatedConfigurationForEffector);

            CommandIntent_UpdateSignalBounds command = new CommandIntent_UpdateSignalBounds(generatedConfigurationForEffector);

            this.serialController.AddPriorityCommand(command);
        }
    }


    /// <summary>
    /// Checks run from the widest scope to the narrowest: comms master, then controller metadata
    /// and connection, then this part. The first failing check decides the status.
    /// </summary>
    public virtual EffectorStatus GetEffectorStatus()
    {
        if (!SerialCommsManager.Instance.live)
        {
            return EffectorStatus.MasterNotLive;
        }

        if (SerialCommsManager.Instance.GetMetaDataForController(serialController) == null)
        {
            return EffectorStatus.DriverNotLive;
        }

        if (SerialCommsManager.Instance.GetMetaDataForController(serialController).AutoconnectDisabled
            || SerialCommsManager.Instance.GetMetaDataForController(serialController).Status != SerialControllerStatus.Connected)
        {
            return EffectorStatus.DriverNotLive;
        }

        if (!live)
        {
            return EffectorStatus.EffectorNotLive;
        }

        return EffectorStatus.LiveAndSynced;
    }

    /// <summary>
    /// Only the master-offline case has text here; subclasses add messages for the others.
    /// </summary>
    public virtual string GetEffectorStatusDescription()
    {
        switch (GetEffectorStatus())
        {
            case EffectorStatus.MasterNotLive:
                return "Master is not live.";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// The clone inherits the live and liveOnLaunch flags and is added to this part's controller
    /// metadata, so collision checks on that controller can see it.
    /// </summary>
    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);

        ((EffectorPart)clone).live = this.live;
        ((EffectorPart)clone).liveOnLaunch = this.liveOnLaunch;
        SerialCommsManager.Instance.GetMetaDataForController(this.serialController).AddEffector((EffectorPart)clone);
    }

    public string GetName()
    {
        return Name;
    }

    public virtual float? GetMaxNormalizedMovementPerSecond()
    {
        return null;
    }

    public virtual void OnHardwareSignalReported(int signal)
    {
        //do nothing
    }

    public virtual bool IsClosedLoop()
    {
        return false;
    }

    /// <summary>
    /// Unlike GetEffectorStatus, this does not check whether autoconnect is disabled; it needs the
    /// part live, comms live, a controller assigned and that controller connected.
    /// </summary>
    public bool LiveAndFullyConnected()
    {
        if (!live)
        {
            return false;
        }

        if (!SerialCommsManager.Instance.live)
        {
            return false;
        }

        if (serialController == null)
        {
            return false;
        }

        if (SerialCommsManager.Instance.GetMetaDataForController(serialController).Status != SerialControllerStatus.Connected)
        {
            return false;
        }

        return true;
    }

}
