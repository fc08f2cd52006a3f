/*
 * Exception types for device errors, undeliverable commands and handshake timeouts;
 * CommandUndeliverableException keeps only the message.
 */
using System;
using UnityEngine;

namespace CalveVan {
    public class SerialDeviceException : Exception {
        public SerialDeviceException(string response) : base(response)
        { 
        }
    }

    public class CommandUndeliverableException : Exception {
        public CommandUndeliverableException(IExecutableCommand executableCommand, string message) : base(message) {
        }
    }

    public class HandshakeTimeoutException : Exception {
    }
}
