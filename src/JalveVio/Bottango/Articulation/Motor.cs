/*
 * Abstract base for motor parts. It keeps a serialized hardware configuration, joint links and
 * horn settings, and converts between raw hardware signals and a normalized 0..1 movement using
 * the min, max and home signals that subclasses supply. Initialization builds a DirectMotorDriver
 * that starts at the home movement, so a subclass must set up its signal values before calling the
 * base InitAsNew. Signals reported by hardware are normalized and passed to the root animatable's
 * driver and to closed-loop control inputs that monitor this motor. Signal limits come from the
 * controller metadata through GetMaxMotorSignalRange, which also reassigns serialController each
 * time it runs.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public abstract class Motor : EffectorPart
    {
        /// <summary>
        /// Owns the pins, speed and signal limits; Pins, MaxSpeed and the subclass signal accessors
        /// all read through it, so it must be set before any of them are used.
        /// </summary>
        public SerializedMotorHardwareConfiguration serializedMotorHardwareConfiguration;
        /// <summary>
        /// Joint links in priority order: index 0 decides the home movement and is the link
        /// rebalanced after bolt calibration.
        /// </summary>
        public List<MotorJointLink> jointLinks = new List<MotorJointLink>();
        /// <summary>
        /// Not serialized, so it starts false after a load; InitAsRestored restores it through
        /// SetSynchronized.
        /// </summary>
        [JsonIgnore] public bool synchronized = false;
        public float hornRange;
        public float hornOffset;
        public bool hornClockwise;

        /// <summary>
        /// Written directly by InitAsNew and DeepCopyFieldsOntoPart, which skips the clamp in the
        /// JogSpeedMultiplier setter.
        /// </summary>
        private float jogSpeedMultiplier = 0.5f;

        /// <summary>
        /// Null means no bolt calibration is applied. Otherwise it holds the offset already added
        /// to both min and max signals, so the next calibration can shift by the difference.
        /// </summary>
        public int? boltCalibrationOffset;

        #region Abstract Movement and Signal Helper Methods
        public abstract string GetSignalDescription();
        public abstract int GetMaxSignalSliderSpeed();
        protected abstract bool AlwaysSynchronized();
        public abstract int GetMinSignal();
        public abstract int GetMaxSignal();
        public abstract void SetMinSignal(int signal);
        public abstract void SetMaxSignal(int signal);
        public abstract int GetHomeSignal();
        public abstract void SetHomeSignal(int signal);
        #endregion

        #region Serialized Fields Properties


        /// <summary>
        /// Clamped to [1, GetMaxMotorSignalRange()]. The serial hardware configuration is refreshed
        /// only when the stored value actually changes, so writing the same value again sends
        /// nothing. For example, 0 is stored as 1, and 40000 on a 16-bit controller is stored as
        /// 32767.
        /// </summary>
        [JsonIgnore]
        public int MaxSpeed
        {
            get => serializedMotorHardwareConfiguration.MaxSpeed;
            set
            {
                if (value < 1)
                {
                    value = 1;
                }
                if (value > GetMaxMotorSignalRange())
                {
                    value = GetMaxMotorSignalRange();
                }
                bool change = serializedMotorHardwareConfiguration.MaxSpeed != value;
                serializedMotorHardwareConfiguration.MaxSpeed = value;
                if (change)
                {
                    RefreshSerialHardwareConfiguration();
                }
            }
        }

        [JsonIgnore]
        public override List<int> Pins
        {
            get
            {
                return serializedMotorHardwareConfiguration.GetPins();
            }
        }

        /// <summary>
        /// Clamped to [0.01, 1]. For example, 0 becomes 0.01 and 3 becomes 1.
        /// </summary>
        public float JogSpeedMultiplier
        {
            get => jogSpeedMultiplier;
            set
            {
                value = Mathf.Clamp(value, .01f, 1);
                jogSpeedMultiplier = value;
            }
        }

        /// <summary>
        /// Negative values are stored as 0. The public hornRange field can still be written
        /// directly without this check.
        /// </summary>
        public float HornRange
        {
            get => hornRange;
            set
            {
                if (value < 0f)
                {
                    value = 0;
                }
                hornRange = value;
            }
        }
        #endregion
        /// <summary>
        /// Base registration runs first. The driver then starts at GetHomeMovement, which reads the
        /// subclass signal values that the subclass has already set before calling this method.
        /// </summary>
        public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
        {
            base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
            Color = new Color(1, 84f / byte.MaxValue, 0);
            Size = Vector3.one;
            jogSpeedMultiplier = .5f;

            animatableDriver = new DirectMotorDriver(this, GetHomeMovement());
            // For motors that are not always synchronized, this leaves the flag false, since it
            // starts false and the reset branch in SetSynchronized needs it to be true.
            SetSynchronized(AlwaysSynchronized());
        }

        /// <summary>
        /// Keeps a deserialized driver if one exists and only builds a new one at the home movement
        /// when none was restored.
        /// </summary>
        public override void InitAsRestored()
        {
            base.InitAsRestored();

            if (animatableDriver == null)
            {
                animatableDriver = new DirectMotorDriver(this, GetHomeMovement());
            }
            SetSynchronized(AlwaysSynchronized());

        }

        /// <summary>
        /// Going offline always clears the synchronized flag. Going live leaves it unchanged, so a
        /// subclass has to set it (Servo does).
        /// </summary>
        public override void SetLive(bool live)
        {
            base.SetLive(live);

            //global sync logic - for now
            if (!this.live)
            {
                synchronized = false;
            }
        }

        /// <summary>
        /// Rejects a motor that uses the same pin twice. For example, pins [3, 3] give a distinct
        /// count of 1 against a count of 2, which reports SelfCollision.
        /// </summary>
        public override CouldGoLiveResult GetCouldGoLiveResult()
        {
            if (Pins.Distinct().Count() != Pins.Count)
            {
                return new CouldGoLiveResult(CouldGoLiveResult.Result.SelfCollision);
            }

            return base.GetCouldGoLiveResult();
        }

        /// <summary>
        /// Signal distance from min to max; the base returns 0 and subclasses override it.
        /// </summary>
        public virtual float GetSignalSizeDelta()
        {
            return 0;
        }

        /// <summary>
        /// Full normalized ranges per second equal MaxSpeed divided by the signal span. For
        /// example, a span of 1000 and MaxSpeed 3000 give 1 / (1000 / 3000) = 3. Abs keeps the
        /// result positive when max is below min.
        /// </summary>
        public override float? GetMaxNormalizedMovementPerSecond()
        {
            return Mathf.Abs(1 / (GetSignalSizeDelta() / (float)serializedMotorHardwareConfiguration.MaxSpeed));
        }

        /// <summary>
        /// The configuration is duplicated through CreateClone and DeepCopyOntoClone, so the clone
        /// does not share it with the source. The clone is then added to the metadata of this
        /// motor's controller.
        /// </summary>
        public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
        {
            base.DeepCopyFieldsOntoPart(clone, rename);

            SerializedMotorHardwareConfiguration cloneSerializedMotorHardwareConfiguration = serializedMotorHardwareConfiguration.CreateClone();
            serializedMotorHardwareConfiguration.DeepCopyOntoClone(cloneSerializedMotorHardwareConfiguration);

            (clone as Motor).serializedMotorHardwareConfiguration = cloneSerializedMotorHardwareConfiguration;

            (clone as Motor).jogSpeedMultiplier = jogSpeedMultiplier;
            (clone as Motor).hornRange = hornRange;
            (clone as Motor).hornOffset = hornOffset;
            (clone as Motor).hornClockwise = hornClockwise;

            //add the motor into the metadata
            SerialCommsManager.Instance.GetMetaDataForController(serialController).AddEffector(clone as Motor);
        }

        /// <summary>
        /// Removing a link that is not present does nothing.
        /// </summary>
        public virtual void RemoveJointLink(MotorJointLink jointLink)
        {
            if (jointLinks.Contains(jointLink))
            {
                jointLinks.Remove(jointLink);
            }
        }

        public virtual void AddJointLink(MotorJointLink jointLink)
        {
            AddJointLink(jointLink, jointLinks.Count);
        }

        /// <summary>
        /// Drops links whose joint is null or no longer among the project parts. They are collected
        /// first because removing from jointLinks while enumerating it would throw. Returns true
        /// when at least one link was removed.
        /// </summary>
        public override bool Sanitize(List<Part> allProjectParts, List<BotAnimationClip> projectAnimationClips)
        {
            List<MotorJointLink> toRemove = new List<MotorJointLink>();

            foreach (var link in jointLinks)
            {
                if (link.articulationJoint == null || !allProjectParts.Contains(link.articulationJoint))
                {
                    LogManager.Instance.LogWarning("Sanitize motor joint link motor " + Name);
                    toRemove.Add(link);
                }
            }

            foreach (var link in toRemove)
            {
                RemoveJointLink(link);
            }

            return toRemove.Count > 0;
        }

        /// <summary>
        /// A link already in the list is ignored. An index past the last element appends; for
        /// example, index 5 with 2 links adds at position 2.
        /// </summary>
        public virtual void AddJointLink(MotorJointLink jointLink, int index)
        {
            if (!jointLinks.Contains(jointLink))
            {
                if (index > jointLinks.Count - 1)
                {
                    jointLinks.Add(jointLink);
                }
                else
                {
                    jointLinks.Insert(index, jointLink);
                }
            }
        }

        /// <summary>
        /// A live motor that is not synchronized is reported as LiveAndDesynced instead of
        /// LiveAndSynced. Other statuses pass through unchanged.
        /// </summary>
        public override EffectorStatus GetEffectorStatus()
        {
            EffectorStatus returnStatus = base.GetEffectorStatus();

            if (returnStatus == EffectorStatus.LiveAndSynced && !synchronized)
            {
                returnStatus = EffectorStatus.LiveAndDesynced;
            }
            return returnStatus;
        }

        #region Animatable Setup Methods

        /// <summary>
        /// Motors cannot hold child parts.
        /// </summary>
        public override bool CanBeParent()
        {
            return false;
        }

        public override BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
        {
            return new MovementAnimationTrack(this, parentClip, false);
        }
        #endregion

        /// <summary>
        /// Two motors that both have I2C addresses, and whose addresses differ, never collide even
        /// if their pin or channel numbers match. In every other case the base pin check decides.
        /// </summary>
        protected override bool CollidesWithPins(IHardwareEffector otherEffector)
        {
            if (otherEffector is Motor)
            {
                int? otherEffectorI2CAddress = (otherEffector as Motor).serializedMotorHardwareConfiguration.GetI2CAddress();

                if (otherEffectorI2CAddress != null)
                {
                    int? thisI2CAddress = serializedMotorHardwareConfiguration.GetI2CAddress();

                    if (thisI2CAddress != null)
                    {
                        otherEffectorI2CAddress = (otherEffector as Motor).serializedMotorHardwareConfiguration.GetI2CAddress();
                        int? thisI2CAddress_LH = serializedMotorHardwareConfiguration.GetI2CAddress();

                        if (otherEffectorI2CAddress != thisI2CAddress_LH)
                        {
                            return false;
                        }
                    }

                }
            }

            return base.CollidesWithPins(otherEffector);
        }

        /// <summary>
        /// Under C# lifted equality, two null addresses compare equal, so a motor without an
        /// address matches a null argument.
        /// </summary>
        protected bool CollidesWithI2CAddress(int? I2CAddress)
        {
            return I2CAddress == serializedMotorHardwareConfiguration.GetI2CAddress();
        }


        #region Control Setup Methods
        public override ILiveControlMap CreateNewControlMap()
        {
            ControlMap_Movement movementMapAdjustment = new ControlMap_Movement();
            movementMapAdjustment.InitAsNew(this);
            return movementMapAdjustment;
        }
        #endregion

        /// <summary>
        /// A change from synchronized to unsynchronized first sends a reset resync with value 0.
        /// Motors that are always synchronized are then forced to true whatever was requested.
        /// </summary>
        public virtual void SetSynchronized(bool synchronized)
        {
            if (this.synchronized && !synchronized)
            {
                ManualSync(CommandIntent_ManualResyncMotor.SyncType.reset, 0);
            }

            if (AlwaysSynchronized())
            {
                this.synchronized = true;
                return;
            }

            this.synchronized = synchronized;
        }

        /// <summary>
        /// Gives the largest signal magnitude the controller accepts: 32767 with no controller,
        /// with the Default_16 range or with an unknown range. It gives 2147483647 for Dynamixel,
        /// where ~(1 &lt;&lt; 31) equals int.MaxValue, and for the Int_32 range.
        /// </summary>
        protected int GetMaxMotorSignalRange()
        {
            serialController = SerialCommsManager.Instance.GetControllerForHardwareEffector(this);

            if (serialController == null)
            {
                return short.MaxValue;
            }

            if (SerialCommsManager.Instance.GetMetaDataForController(serialController).communicationType == SerialCommunicationType.Dynamixel)
            {
                return ~(1 << 31);
            }

            if (SerialCommsManager.Instance.GetMetaDataForController(serialController).communicationTypeMetaData.sharedSerialAPIMetadata.signalRange == MaxMotorSignalRange.Default_16)
            {
                return short.MaxValue;
            }
            else if (SerialCommsManager.Instance.GetMetaDataForController(serialController).communicationTypeMetaData.sharedSerialAPIMetadata.signalRange == MaxMotorSignalRange.Int_32)
            {
                return int.MaxValue;
            }
            else
            {
                return short.MaxValue;
            }
        }

        #region Serial Hardware Methods
        /// <summary>
        /// Does nothing when no serial effector is attached.
        /// </summary>
        public void ManualSync(CommandIntent_ManualResyncMotor.SyncType syncType, int syncValue)
        {
            if (serialEffector != null)
            {
                serialEffector.ManualResync(syncType, syncValue);
            }
        }

        /// <summary>
        /// The signal is normalized with Unity's clamped InverseLerp. For example, min 1000, max
        /// 2000 and signal 1250 give 0.25, and 2500 gives 1. The result goes to the root
        /// animatable's driver, and then to every closed-loop input provider in the active control
        /// scheme that monitors this motor.
        /// </summary>
        public override void OnHardwareSignalReported(int signal)
        {
            float currentMovement = Mathf.InverseLerp(GetMinSignal(), GetMaxSignal(), signal);
            IAnimatableDriverTarget hardwareTarget = new MovementDriverTarget(GetAnimatableDriver(), currentMovement);

            bool isOurLeader = true;
            IAnimatable rootAnimatable = PartDepot.Instance.GetRootParentAnimatable(this, isOurLeader);
            rootAnimatable.GetAnimatableDriver().HandleHarwareTargetReported(this, hardwareTarget);

            // Without an active control scheme there are no closed-loop inputs to update.
            if(ControlSchemeManager.Instance.activeControlScheme is null)
            {
                return;
            }

            List<ILiveControlMap> controlMaps = ControlSchemeManager.Instance.activeControlScheme.GetControlMaps(false);

            foreach (var map in controlMaps)
            {
                List<int> allBindingIndexes = map.GetAllBindingIndexes(true);
                foreach (var bindingIndex in allBindingIndexes)
                {
                    if (map.GetInputProviderAtBindingIndex(bindingIndex) is ControlMapInputProvider_ClosedLoopEffector &&
                        (map.GetInputProviderAtBindingIndex(bindingIndex) as ControlMapInputProvider_ClosedLoopEffector).effectorToMonitor== this)
                    {
                        (map.GetInputProviderAtBindingIndex(bindingIndex) as ControlMapInputProvider_ClosedLoopEffector).RecieveValue(currentMovement);   
                    }
                }

            }
        }
        #endregion

        #region Joint Companion Methods

        /// <summary>
        /// The first joint link's home takes priority. Otherwise the home signal is normalized. For
        /// example, home 1500 in 1000..2000 gives 0.5.
        /// </summary>
        public float GetHomeMovement()
        {
            if (jointLinks.Count > 0)
            {
                return jointLinks[0].GetHomeMovement();
            }

            return Mathf.InverseLerp(GetMinSignal(), GetMaxSignal(), GetHomeSignal());
        }

        /// <summary>
        /// Inverse of GetHomeMovement. Movement 0.25 in 1000..2000 gives the home signal 1250.
        /// </summary>
        public void SetHomeMovement(float movement)
        {
            SetHomeSignal(Mathf.RoundToInt(Mathf.Lerp(GetMinSignal(), GetMaxSignal(), movement)));
        }

        /// <summary>
        /// Clamps the calibration to [-100, 100] and shifts min and max by the difference from the
        /// previous offset, with null treated as 0. For example, going from an offset of 10 to 30
        /// moves min 1010 to 1030. The first joint link then rebalances while keeping the primary
        /// joint's home.
        /// </summary>
        public void SetBoltCalibration(int calibration)
        {
            //clamp
            if (calibration < -100)
            {
                calibration = -100;
            }
            else if (calibration > 100)
            {
                calibration = 100;
            }

            int delta = calibration - (boltCalibrationOffset ?? 0);

            SetMinSignal(GetMinSignal() + delta);
            SetMaxSignal(GetMaxSignal() + delta);

            if (jointLinks.Count > 0)
            {
                jointLinks[0].conflictResolutionStrategy = MotorJointLink.ConflictResolutionStrategy.UsePrimaryJointHome;
                jointLinks[0].Reballance();
            }

            boltCalibrationOffset = calibration;
        }

        /// <summary>
        /// Setting 0 first undoes the shift already applied to min and max; clearing to null
        /// afterwards marks the motor as uncalibrated.
        /// </summary>
        public void ResetBoltCalibration()
        {
            SetBoltCalibration(0);
            boltCalibrationOffset = null;
        }

        /// <summary>
        /// Any of min, max or home whose magnitude exceeds the controller range is set to that
        /// range, keeping its sign. For example, with a range of 32767, min -40000 becomes -32767
        /// and home 50000 becomes 32767.
        /// </summary>
        public void ReclampSignalRange()
        {
            int signalMax = GetMaxMotorSignalRange();

            if (Mathf.Abs(GetMinSignal()) > signalMax)
            {
                if (GetMinSignal() >= 0)
                {
                    SetMinSignal(GetMaxMotorSignalRange());
                }
                else
                {
                    SetMinSignal(GetMaxMotorSignalRange() * -1);
                }
            }
            if (Mathf.Abs(GetMaxSignal()) > signalMax)
            {
                if (GetMaxSignal() >= 0)
                {
                    SetMaxSignal(GetMaxMotorSignalRange());
                }
                else
                {
                    SetMaxSignal(GetMaxMotorSignalRange() * -1);
                }
            }
            if (Mathf.Abs(GetHomeSignal()) > signalMax)
            {
                if (GetHomeSignal() >= 0)
                {
                    SetHomeSignal(GetMaxMotorSignalRange());
                }
                else
                {
                    SetHomeSignal(GetMaxMotorSignalRange() * -1);
                }
            }
        }
        #endregion
    }
}
