/*
 * Splits an effector contract into two parts. The public part covers start, stop, manual resync,
 * description, curve intents for a given time, adding or clearing curves, and updating the
 * hardware configuration. It inherits the internal part, which exposes that configuration and
 * invalidation.
 */
using UnityEngine;

namespace CalveVan
{
    public interface ISerialEffector : ISerialEffectorInternal
    {
        void Start();
        void Stop();

        void ManualResync(CommandIntent_ManualResyncMotor.SyncType sync, int syncValue);
        string GetDescription();
        ICommandIntent GetCurveCommandIntent(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS);

        void AddCurve(ISerialCurve curve);

        void ClearAllCurves(bool alsoClearOnDevice = true);

        void UpdateHardwareConfiguration(ISerialHardwareConfiguration referenceConfiguration);
    }

    public interface ISerialEffectorInternal
    {
        ISerialHardwareConfiguration HardwareConfiguration { get; }

        void Invalidate();
    }
}
