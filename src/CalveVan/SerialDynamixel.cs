/*
 * Effector for a Dynamixel motor that adds position polling to the base curve handling. Its
 * DynamixelHardwareConfiguration makes GetCurveCommandIntent choose JITInstant on Dynamixel links,
 * so curves go out one at a time as their start times arrive. Polling is switched on and off
 * through priority torque commands together with a flag that callers read.
 */
using UnityEngine;

namespace CalveVan {
    public class SerialDynamixel : AbstractSerialEffector, IClosedLoopSerialEffector {
		private DynamixelHardwareConfiguration _dynamixelHardwareConfiguration;
        public override ISerialHardwareConfiguration HardwareConfiguration { get { return _dynamixelHardwareConfiguration; } }

        public SerialDynamixel(DynamixelHardwareConfiguration configuration, SerialController controller) : base(controller) {
			Utils.AssertThat(configuration != null, "SerialDynamixel _IT_SPAC_Start_0004");
			_dynamixelHardwareConfiguration = configuration;
		}

		public override string GetDescription() {
            return HardwareConfiguration.GetDescription();
        }

        /// <summary>
        /// Copies the goal range and speed into the existing configuration in place, after
        /// asserting that the new one is a DynamixelHardwareConfiguration.
        /// </summary>
        public override void UpdateHardwareConfiguration(ISerialHardwareConfiguration configuration) {

            Utils.AssertThat(configuration != null, "_IT_CLSE_UpdateServoParams");
            Utils.AssertThat(_dynamixelHardwareConfiguration != null, "_IT_CLSE_UpdateServoParams");
            Utils.AssertThat(configuration is DynamixelHardwareConfiguration, "_IT_CLSE_UpdateServoParams");

            _dynamixelHardwareConfiguration.MinGoal = (configuration as DynamixelHardwareConfiguration).MinGoal;
            _dynamixelHardwareConfiguration.MaxGoal = (configuration as DynamixelHardwareConfiguration).MaxGoal;
            _dynamixelHardwareConfiguration.MaxSpeed = (configuration as DynamixelHardwareConfiguration).MaxSpeed;
        }

        /// <summary>
        /// Queues a torque-off command ahead of curve commands, then sets the flag that
        /// ShouldPollPosition returns.
        /// </summary>
        public void BeginPollingPosition() {
            _controller.AddPriorityCommand(new CommandIntent_ToggleTorque(_dynamixelHardwareConfiguration, false));
            shouldPollPosition = true;
        }

        /// <summary>
        /// Reverses BeginPollingPosition: it queues torque back on and clears the polling flag.
        /// </summary>
        public void EndPollingPosition() {
            _controller.AddPriorityCommand(new CommandIntent_ToggleTorque(_dynamixelHardwareConfiguration, true));
            shouldPollPosition = false;
        }

        bool shouldPollPosition = false;
        public bool ShouldPollPosition() {
            return shouldPollPosition;
        }
    }
}
