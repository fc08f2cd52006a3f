/*
 * Hardware effector contract covering its serial effector, registration with a serial controller,
 * collision checks against other effectors, identity, status and pins. It also generates a
 * hardware configuration, optionally from an overriding start target, and gives a nullable maximum
 * normalized speed.
 */
using System.Collections.Generic;
using CalveVan;
using UnityEngine;

public interface IHardwareEffector
{
    ISerialEffector GetSerialEffector();
    void RegisterWithSerialController(SerialController controller);
    void DeregisterWithSerialController();
    bool CollidesWithEffector(IHardwareEffector otherEffector);
    string GetSerialIdentifier();
    EffectorStatus GetEffectorStatus();

    List<int> Pins { get; }

    string GetName();

    ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null);
    float? GetMaxNormalizedMovementPerSecond();
}
