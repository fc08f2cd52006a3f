/*
 * Servo motor whose signal is a PWM pulse range. Min, max and home live in a servo hardware
 * configuration, and each setter clamps its value and pulls home back inside the new range. New
 * servos start with a pin configuration of 1000 to 2000 with home 1500, set before the base
 * initialization builds the driver. When the hardware configuration is generated, pin or I2C
 * settings are produced using either the own PWM range or the range produced by a leader's
 * post-processor. A servo always counts as synchronized, and it mirrors its live state into that
 * flag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using JalveVio.Bottango.ArticulationView;
using UnityEngine;
using CalveVan;

namespace JalveVio.Bottango.Articulation
{
    public class Servo : Motor
    {
        #region PWM Range Properties
        /// <summary>
        /// Stored without clamping until the part is initialized; after that the HomePWM setter
        /// keeps it within min and max.
        /// </summary>
        protected int _homePWM;

        /// <summary>
        /// Negative values become 0, values are capped at the controller range, and a value equal
        /// to max is lowered by one. Assigning HomePWM to itself re-clamps home into the new range.
        /// For example, with home 1500, setting min to 1600 moves home to 1600.
        /// </summary>
        [JsonIgnore]
        public int MinimumPWM {
            get => (serializedMotorHardwareConfiguration as SerializedServoHardwareConfiguration).MinPwm;
            set
            {
                if (value < 0)
                {
                    value = 0;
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
                if (value == MaximumPWM)
                {
                    value = MaximumPWM - 1;
                }

                bool change = (serializedMotorHardwareConfiguration as SerializedServoHardwareConfiguration).MinPwm != value;
                (serializedMotorHardwareConfiguration as SerializedServoHardwareConfiguration).MinPwm = value;
                HomePWM = HomePWM;
                if (change)
                {
                    RefreshSerialHardwareConfiguration();
                }
            }
        }

        [JsonIgnore]
        public int MaximumPWM {
            get => (serializedMotorHardwareConfiguration as SerializedServoHardwareConfiguration).MaxPwm;
            set
            {
                if (value < 0)
                {
                    value = 0;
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
                // An equal value is moved up by one so min and max stay distinct, or down at the
                // range's limit.
                if (value == MinimumPWM)
                {
                    value = MinimumPWM < GetMaxMotorSignalRange() ? MinimumPWM + 1 : MinimumPWM - 1;
                }
                bool change = (serializedMotorHardwareConfiguration as SerializedServoHardwareConfiguration).MaxPwm != value;
                (serializedMotorHardwareConfiguration as SerializedServoHardwareConfiguration).MaxPwm = value;
                HomePWM = HomePWM;
                if (change)
                {
                    RefreshSerialHardwareConfiguration();
                }
            }
        }

        /// <summary>
        /// Before initialization the value is stored as given; Servo.InitAsNew relies on this when
        /// it sets 1500. After that it is clamped between min and max in either order. For example,
        /// with min 2000 and max 1000, the value 2500 becomes 2000 and 500 becomes 1000.
        /// </summary>
        public int HomePWM {
            get => _homePWM;
            set
            {
                if (!initialized)
                {
                    _homePWM = value;
                    return;
                }

                if(MinimumPWM < MaximumPWM)
                {
                    if (value < MinimumPWM)
                    {
                        value = MinimumPWM;
                    }
                    if (value > MaximumPWM)
                    {
                        value = MaximumPWM;
                    }
                }
                else
                {
                    if (value > MinimumPWM)
                    {
                        value = MinimumPWM;
                    }
                    if (value < MaximumPWM)
                    {
                        value = MaximumPWM;
                    }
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
                _homePWM = value;
            }
        }

        #endregion
        #region Part Base Methods

        /// <summary>
        /// The pin configuration and its defaults are created before the base call, because base
        /// InitAsNew creates the driver from the home movement: 1500 in 1000..2000 gives 0.5.
        /// </summary>
        public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
        {
            serializedMotorHardwareConfiguration = new SerializedPinServoHardwareConfiguration();
            serializedMotorHardwareConfiguration.MaxSpeed = 3000;
            (serializedMotorHardwareConfiguration as SerializedPinServoHardwareConfiguration).MinPwm = 1000;
            (serializedMotorHardwareConfiguration as SerializedPinServoHardwareConfiguration).MaxPwm = 2000;
            (serializedMotorHardwareConfiguration as SerializedPinServoHardwareConfiguration).Pin = 0;
            HomePWM = 1500;
            HornRange = 180;
            hornClockwise = false;

            base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        }

        /// <summary>
        /// partView is assigned here because base AttachView calls Configure on it.
        /// </summary>
        public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
        {
            partView = instantiatedView.AddComponent<ServoView>();

            if (Name == string.Empty)
            {
                Name = "Servo Motor";
            }

            base.AttachView(instantiatedView, arguments);
        }

        /// <summary>
        /// Negative when the range is inverted; for example, min 2000 and max 1000 give -1000.
        /// </summary>
        public override float GetSignalSizeDelta()
        {
            return MaximumPWM - MinimumPWM;
        }

        public override Part CreateDuplicate()
        {
            return new Servo();
        }

        /// <summary>
        /// Home is copied after the base call, which has already given the clone its own copy of
        /// the configuration and so its min and max.
        /// </summary>
        public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
        {
            base.DeepCopyFieldsOntoPart(clone, rename);
            (clone as Servo).HomePWM = HomePWM;
        }

        /// <summary>
        /// Servo-specific text for three statuses; every other status uses the base description.
        /// </summary>
        public override string GetEffectorStatusDescription()
        {
            switch (GetEffectorStatus())
            {
                case EffectorStatus.EffectorNotLive:
                    return "This servo is not live.";
                case EffectorStatus.DriverNotLive:
                    return "This servo's driver \"" + serialController.Name + "\" is not live.";
                case EffectorStatus.LiveAndSynced:
                    return "This servo is live.";
            }
            return base.GetEffectorStatusDescription();
        }

        /// <summary>
        /// Replaces the base rule, which only cleared the flag, so going live also marks the servo
        /// synchronized.
        /// </summary>
        public override void SetLive(bool live)
        {
            base.SetLive(live);
            synchronized = this.live;
        }
        #endregion

        #region Motor Base Methods
        public override string GetSignalDescription()
        {
            return "PWM";
        }
        /// <summary>
        /// Returns null for configuration types other than pin and I2C.
        /// </summary>
        public override CalveVan.ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
        {

            int currentMinPWM = MinimumPWM;
            int currentMaxPWM = MaximumPWM;

            // A follower of a range-offset post-processor with a leader sends the post-processed
            // signal range instead of its own min and max.
            if (postProcessorAsFollower != null &&
                postProcessorAsFollower is EffectorRangeOffsetPostProcessor &&
                postProcessorAsFollower.Leader != null)
            {
                Vector2Int params_range = (postProcessorAsFollower as EffectorRangeOffsetPostProcessor).GetFullPostProcessedRangeOfFollowerSignal();

                currentMinPWM = params_range.x;
                currentMaxPWM = params_range.y;
            }

            // Evaluated when called rather than now. It gives the PWM for the override target, or
            // else for the driver's current target. For example, the range 1000..2000 with target
            // movement 0.25 gives 1250.
            Func<int> getLocationParamsForTargetMethod = () =>
             {
                 if (overrideStartingTarget == null)
                 {
                     return Mathf.RoundToInt(Mathf.Lerp(currentMinPWM, currentMaxPWM, (GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement));
                 }
                 else
                 {
                     return Mathf.RoundToInt(Mathf.Lerp(currentMinPWM, currentMaxPWM, (overrideStartingTarget as MovementDriverTarget).targetMovement));
                 }
             };
            if (serializedMotorHardwareConfiguration is SerializedPinServoHardwareConfiguration)
            {
                return new PinServoHardwareConfiguration((serializedMotorHardwareConfiguration as SerializedPinServoHardwareConfiguration).Pin,
                    currentMinPWM,
                    currentMaxPWM,
                    MaxSpeed,
                    getLocationParamsForTargetMethod
                    );
            }
            else if (serializedMotorHardwareConfiguration is SerializedI2CServoHardwareConfiguration)
            {
                // For I2C servos the Pin value is passed as the channel on the device at
                // I2CAddress.
                int channel = (serializedMotorHardwareConfiguration as SerializedI2CServoHardwareConfiguration).Pin;

                return new I2CServoHardwareConfiguration((serializedMotorHardwareConfiguration as SerializedI2CServoHardwareConfiguration).I2CAddress,
                    channel,
                    currentMinPWM,
                    currentMaxPWM,
                    MaxSpeed,
                    getLocationParamsForTargetMethod
                    );
            }
            //not supported
            return null;
        }

        protected override bool AlwaysSynchronized()
        {
            return true;
        }

        public override int GetMinSignal()
        {
            return MinimumPWM;
        }

        public override void SetMinSignal(int signal)
        {
            MinimumPWM = signal;
        }

        public override int GetMaxSignal()
        {
            return MaximumPWM;
        }

        public override void SetMaxSignal(int signal)
        {
            MaximumPWM = signal;
        }

        public override int GetHomeSignal()
        {
            return HomePWM;
        }

        public override void SetHomeSignal(int signal)
        {
            HomePWM = signal;
        }

        public override int GetMaxSignalSliderSpeed()
        {
            return 100;
        }

        #endregion
    }
}
