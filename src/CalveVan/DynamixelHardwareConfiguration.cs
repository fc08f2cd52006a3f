/*
 * Holds the settings of one Dynamixel effector and turns them into register and deregister command
 * intents and a serial effector for a given controller. The settings are its byte id, goal range,
 * speed limit, protocol and control table.
 */
using UnityEngine;

namespace CalveVan
{
    public class DynamixelHardwareConfiguration : ISerialHardwareConfiguration
    {
        /// <summary>
        /// The goal and speed limits stay writable after construction, unlike the identity fields
        /// below.
        /// </summary>
        public int MinGoal;
        public int MaxGoal;
        public int MaxSpeed;

        public readonly EffectorPart EffectorPart;
        public readonly byte Id;
        public readonly DynamixelControlTable ControlTable;
        public readonly int Protocol;

        public DynamixelHardwareConfiguration(byte id, int minGoal, int maxGoal, int maxSpeed, int protocol, DynamixelControlTable controlTable, EffectorPart effectorPart)
        {
            Id = id;
            MinGoal = minGoal;
            MaxGoal = maxGoal;
            EffectorPart = effectorPart;
            MaxSpeed = maxSpeed;
            ControlTable = controlTable;
            Protocol = protocol;
        }

        #region ISerialHardwareConfiguration
        public string GetIdentifier()
        {
            // The identifier is the id in decimal, so id 7 gives "7".
            return Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public string GetDescription()
        {
            return "Dynamixel " + Id.ToString();
        }


        public ICommandIntent GetRegisterCommandIntent()
        {
            return new CommandIntent_RegisterDynamixel(this);
        }

        public virtual ICommandIntent GetDeregisterCommandIntent()
        {
            return new CommandIntent_DeregisterEffector(this);
        }

        /// <summary>
        /// Each call returns a new SerialDynamixel bound to the given controller.
        /// </summary>
        public ISerialEffector CreateEffector(SerialController controller)
        {
            return new SerialDynamixel(this, controller);
        }
        #endregion
    }
}
