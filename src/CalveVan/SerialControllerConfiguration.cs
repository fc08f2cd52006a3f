/*
 * Bundles a controller's time sync interval with delegates it calls to get its name, to decide
 * whether hardware or peers may register, and to read, clear or look up relay peer data.
 */
using System;

namespace CalveVan
{
    public class SerialControllerConfiguration
    {
        private readonly int _timeSyncInterval;
        private readonly Func<string> _name;

        public readonly Func<ISerialHardwareConfiguration, bool> CouldRegisterHardware;
        public readonly Func<bool> CouldRegisterPeers;
        public readonly Func<int?> getActiveRelayPeerId;
        public readonly Action clearActiveRelayPeerId;
        public readonly Func<SerialController, Byte[]> relayPeerMac;

        public int TimeSyncInterval { get { return _timeSyncInterval; } }
        /// <summary>
        /// Calls the name delegate on every read, so the name is fetched anew each time rather than
        /// stored.
        /// </summary>
        public string Name { get { return _name(); } }

        /// <summary>
        /// No argument is checked for null; a null name delegate fails only when Name is read.
        /// </summary>
        public SerialControllerConfiguration(Func<string> name,
            Func<ISerialHardwareConfiguration, bool> couldRegisterHardware,
            Func<int?> getActiveRelayPeerId, Action clearActiveRelayPeerId, Func<SerialController, Byte[]> relayPeerMac, Func<bool> couldRegisterPeers,
            int timeSyncInterval)
        {
            _name = name;
            this.CouldRegisterHardware = couldRegisterHardware;
            this.getActiveRelayPeerId = getActiveRelayPeerId;
            this.clearActiveRelayPeerId = clearActiveRelayPeerId;
            this.relayPeerMac = relayPeerMac;
            this.CouldRegisterPeers = couldRegisterPeers;
            _timeSyncInterval = timeSyncInterval;
        }
    }
}
