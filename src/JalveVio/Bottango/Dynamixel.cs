/*
 * Drives a position-controlled motor whose minimum, maximum and home goal positions feed the base
 * Motor signal methods. The minimum and maximum are kept in the serialized hardware configuration,
 * and the home position is kept in its own field. The minimum and maximum setters keep the two
 * values apart and within the motor's signal range, pull home back inside the new bounds, and
 * regenerate the hardware configuration only when the stored value actually changed.
 * GenerateSerialHardwareConfiguration bundles ID, protocol, range, speed and a control table,
 * looked up by model name or taken from the custom table. When the motor follows a leader through
 * a range-offset post processor, that processor's range replaces the motor's own.
 */
using CalveVan;
using Newtonsoft.Json;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{

    public class Dynamixel : Motor
    {
        /// <summary>
        /// A model equal to this key selects customControlTable instead of a lookup by model name.
        /// </summary>
        public const string CUSTOM_CONTROL_KEY = "custom";

        #region serialized values
        [JsonIgnore]
        public int MinimumGoalPos
        {
            get => ((SerializedDynamixelHardwareConfiguration)serializedMotorHardwareConfiguration).minGoalPos;
            set
            {
                //necessary to avoid a GlmSharp Unimplemented exception when attempting to clamp a with no possible range
                if (value == MaximumGoalPos)
                {
                    // Equal bounds are forced one step apart: with a maximum of 4095, a requested
                    // minimum of 4095 becomes 4094.
                    value = MaximumGoalPos - 1;
                }
                // Any magnitude beyond GetMaxMotorSignalRange is clamped to that range, keeping
                // its sign.
                if (Mathf.Abs(value) > GetMaxMotorSignalRange())
                {
                    if (value >= 0)
                        value = GetMaxMotorSignalRange();
                    else
                        value = GetMaxMotorSignalRange() * -1;
                }
                // The change is tested before the write, so assigning the current value does not
                // trigger RefreshSerialHardwareConfiguration.
                bool changed = ((SerializedDynamixelHardwareConfiguration)serializedMotorHardwareConfiguration).minGoalPos != value;
                ((SerializedDynamixelHardwareConfiguration)serializedMotorHardwareConfiguration).minGoalPos = value;
                // Reassigning home through its own setter re-clamps it to the new bounds: home
                // 2047 with a new maximum of 1000 becomes 1000.
                HomeGoalPos = HomeGoalPos;
                if (changed)
                    RefreshSerialHardwareConfiguration();
            }
        }

        [JsonIgnore]
        public int MaximumGoalPos
        {
            get => ((SerializedDynamixelHardwareConfiguration)serializedMotorHardwareConfiguration).maxGoalPos;
            set
            {
                //necessary to avoid a GlmSharp Unimplemented exception when attempting to clamp a with no possible range
                if (value < 0)
                    value = 0;
                // The maximum is floored at 0 before it is separated from the minimum, so a
                // minimum of 0 pushes a requested maximum of 0 up to 1.
                if (value == MinimumGoalPos)
                {
                    value = MinimumGoalPos + 1;
                }
                if (Mathf.Abs(value) > GetMaxMotorSignalRange())
                {
                    if (value >= 0)
                        value = GetMaxMotorSignalRange();
                    else
                        value = GetMaxMotorSignalRange() * -1;
                }
                bool changed = ((SerializedDynamixelHardwareConfiguration)serializedMotorHardwareConfiguration).maxGoalPos != value;
                ((SerializedDynamixelHardwareConfiguration)serializedMotorHardwareConfiguration).maxGoalPos = value;
                HomeGoalPos = HomeGoalPos;
                if (changed)
                    RefreshSerialHardwareConfiguration();
            }
        }

        protected int _homeGoalPos;
        public int HomeGoalPos
        {
            get => _homeGoalPos;
            set
            {
                // While initialized is false the value is stored raw; InitAsNew assigns 2047 this
                // way before calling base.InitAsNew.
                if (!initialized)
                {
                    //too early to clamp
                    _homeGoalPos = value;
                    return;
                }
                // Home is clamped first to the minimum and maximum, then to the motor's signal
                // range magnitude.
                if (value < MinimumGoalPos)
                    value = MinimumGoalPos;
                if (value > MaximumGoalPos)
                    value = MaximumGoalPos;

                if (Mathf.Abs(value) > GetMaxMotorSignalRange())
                {
                    if (value >= 0)
                        value = GetMaxMotorSignalRange();
                    else
                        value = GetMaxMotorSignalRange() * -1;
                }
                _homeGoalPos = value;
            }
        }
        #endregion

        //custom values

        [JsonProperty]
        public string model;
        [JsonProperty]
        public DynamixelControlTable customControlTable;


        #region inherited functions

        public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
        {
            // The defaults are written straight to the configuration fields, skipping the clamping
            // and refresh in the property setters: range 0 to 4095, speed 4095, ID 1, protocol 2.
            serializedMotorHardwareConfiguration = new SerializedDynamixelHardwareConfiguration();
            serializedMotorHardwareConfiguration.MaxSpeed = 4095;
            ((SerializedDynamixelHardwareConfiguration)serializedMotorHardwareConfiguration).minGoalPos = 0;
            ((SerializedDynamixelHardwareConfiguration)serializedMotorHardwareConfiguration).maxGoalPos = 4095;
            ((SerializedDynamixelHardwareConfiguration)serializedMotorHardwareConfiguration).ID = 1;
            ((SerializedDynamixelHardwareConfiguration)serializedMotorHardwareConfiguration).Protocol = 2;

            // 2047 sits at the middle of the default 0 to 4095 range.
            HomeGoalPos = 2047;

            model = "XL430-W250";

            // The default horn covers 360 degrees and turns clockwise.
            HornRange = 360;
            hornClockwise = true;

            customControlTable = null;

            // The base is initialized only after the hardware configuration and the defaults
            // exist.
            base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        }

        public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
        {
            partView = instantiatedView.AddComponent<DynamixelView>();

            //give it a default name
            if (Name == string.Empty)
            {
                // A default name is given only when the name is empty.
                Name = "DYNAMIXEL";
            }

            base.AttachView(instantiatedView, arguments);
        }


        public override float GetSignalSizeDelta()
        {
            // With the default range of 0 to 4095 the delta is 4095.
            return MaximumGoalPos - MinimumGoalPos;
        }

        public override Part CreateDuplicate()
        {
            // Returns a blank instance; DeepCopyFieldsOntoPart fills in its fields afterwards.
            return new Dynamixel();
        }

        public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
        {
            base.DeepCopyFieldsOntoPart(clone, rename);

            ((Dynamixel)clone).HomeGoalPos = HomeGoalPos;
            ((Dynamixel)clone).model = model;
            // The custom table is cloned onto the copy only when one exists; otherwise the copy
            // keeps its own value.
            if (customControlTable != null)
            {
                ((Dynamixel)clone).customControlTable = customControlTable.Clone();
            }
        }

        public override string GetEffectorStatusDescription()
        {
            // Three statuses get DYNAMIXEL wording; every other status uses the base description.
            switch (GetEffectorStatus())
            {
                case EffectorStatus.EffectorNotLive:
                    return "This DYNAMIXEL is not live.";
                case EffectorStatus.DriverNotLive:
                    return "This DYNAMIXEL's driver \"" + serialController.Name + "\" is not live.";
                case EffectorStatus.LiveAndSynced:
                    return "This DYNAMIXEL is live.";
                default:
                    return base.GetEffectorStatusDescription();
            }
        }

        public override void SetLive(bool live)
        {
            base.SetLive(live);

            // Synchronized is set to the live state that base.SetLive leaves behind.
            synchronized = this.live;
        }

        public override string GetSignalDescription()
        {
            return "Position";
        }

        public override ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
        {
            byte newID = ((SerializedDynamixelHardwareConfiguration)serializedMotorHardwareConfiguration).ID;
            int protocol = ((SerializedDynamixelHardwareConfiguration)serializedMotorHardwareConfiguration).Protocol;

            int minGoalPos = MinimumGoalPos;
            int maxGoalPos = MaximumGoalPos;

            DynamixelControlTable dynamixelControlTable;
            // As a follower of a leader through a range-offset post processor, the motor sends
            // that processor's full post-processed range instead of its own bounds.
            if (postProcessorAsFollower != null
                && postProcessorAsFollower is EffectorRangeOffsetPostProcessor
                && postProcessorAsFollower.Leader != null)
            {
                Vector2Int range = ((EffectorRangeOffsetPostProcessor)postProcessorAsFollower).GetFullPostProcessedRangeOfFollowerSignal();
                minGoalPos = range.x;
                maxGoalPos = range.y;
            }


            dynamixelControlTable = null;
            if (model != CUSTOM_CONTROL_KEY)
            {
                // A named model takes its control table from the model manager.
                dynamixelControlTable = DynamixelModelManager.Instance.GetControlTableForModel(model);
            }
            else
            {
                // The custom model sends a clone of customControlTable.
                dynamixelControlTable = customControlTable.Clone();
            }

            return new DynamixelHardwareConfiguration(newID, minGoalPos, maxGoalPos, MaxSpeed, protocol, dynamixelControlTable, this);
        }

        /// <summary>
        /// Reports this motor as always synchronized.
        /// </summary>
        protected override bool AlwaysSynchronized()
        {
            return true;
        }

        /// <summary>
        /// The Motor signal accessors map directly onto the goal position properties, so every
        /// setter below also passes through their clamping.
        /// </summary>
        public override int GetMinSignal()
        {
            return MinimumGoalPos;
        }

        public override void SetMinSignal(int signal)
        {
            MinimumGoalPos = signal;
        }

        public override int GetMaxSignal()
        {
            return MaximumGoalPos;
        }

        public override void SetMaxSignal(int signal)
        {
            MaximumGoalPos = signal;
        }

        public override int GetHomeSignal()
        {
            return HomeGoalPos;
        }

        public override void SetHomeSignal(int signal)
        {
            HomeGoalPos = signal;
        }

        /// <summary>
        /// Caps the signal slider speed at 100.
        /// </summary>
        public override int GetMaxSignalSliderSpeed()
        {
            return 100;
        }

        /// <summary>
        /// Reports this motor as closed loop.
        /// </summary>
        public override bool IsClosedLoop()
        {
            return true;
        }

        #endregion
    }
}
