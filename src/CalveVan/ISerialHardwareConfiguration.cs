/*
 * Hardware setup contract that produces register and deregister intents, creates an effector for a
 * controller, and gives a description and an identifier.
 */
using UnityEngine;

namespace CalveVan
{
    public interface ISerialHardwareConfiguration
    {
        ICommandIntent GetRegisterCommandIntent();
        ICommandIntent GetDeregisterCommandIntent();

        ISerialEffector CreateEffector(SerialController controller);


        string GetDescription();
        string GetIdentifier();
    }
}
