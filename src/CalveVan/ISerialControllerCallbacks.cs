using System;
using UnityEngine;

namespace CalveVan
{
    /// <summary>
    /// Events a serial controller reports to its owner.
    /// </summary>
    public interface ISerialControllerCallbacks
    {
        void OnHandshakeSuccessful(SerialController source, string driverVersion);

        /// <summary>
        /// Different out of date bottango driver versions respond with slightly different versions
        /// that carry critical information for our decisions about the driver UI.
        /// If the version isn't fully up to date, but close enough to function, we should treat
        /// it as handshake successful callback and this is an option in case we want to promt the user to update.
        /// If the version isn't sufficent for the current run of the application, it will come in through 
        /// this callback
        /// </summary>
        void OnHandshakeWrongVersion(SerialController source, string driverVersion);

        /// <summary>
        /// Called when no handshake reply arrives in time.
        /// </summary>
        void OnHandshakeTimeout(SerialController source);

        void OnControllerReportedListenOnly(SerialController source);
        void OnControllerModulesReported(SerialController source, SerialControllerModules modules);
        void OnEffectorSyncComplete(SerialController source, string identifier);

        /// <summary>
        /// When isFatal is true, the controller cannot continue.
        /// </summary>
        void OnError(SerialController source, Exception error, bool isFatal);
        void OnReboot(SerialController source);

        void OnIncomingRequest(SerialController source, string request);

        void OnLostPeer(SerialController source, string response);
        void OnControllerStopped(SerialController source, string portName);
        /// <summary>
        /// Reports the raw signal position read from hardware.
        /// </summary>
        void OnHardwareEffectorSignalReported(EffectorPart effectorPart, int position);
        /// <summary>
        /// A bridge registered a relayed peer under the given ID.
        /// </summary>
        void OnBridgeRegisteredRelayPeer(SerialController bridge, SerialController peer, int id);
        void OnReceivedMACAddress(SerialController controller, byte[] address);
        void OnReceivedAudioEffectorStatus(BotMediaEffector mediaEffector, I2SExportedAudioStatus audioStatus);
        void OnLog(string msg, long timeInMS, SerialController context, LogLevel logLevel);
        void OnLog(LogMessage msg);
        /// <summary>
        /// The secondary serial callbacks cover the open, error and close events of a controller's
        /// second port.
        /// </summary>
        void OnSecondarySerialSuccessfulyOpened(SerialController controller, string port);
        void OnSecondarySerialOpenError(SerialController controller, string port, Exception exc);
        void OnSecondarySerialReadWriteError(SerialController controller, string port, Exception exc);
        void OnSecondarySerialClosed(SerialController controller, string port);
        void OnConfigurationChangeComplete(SerialController controller);
    }
}
