/*
 * Contract for a serial port link that clears and reads input, sends normal or stop commands and
 * returns success, closes the port, and reports its name, open state and blocked state.
 */
using System.IO.Ports;
using UnityEngine;

namespace CalveVan
{
    public interface ISerialBridge
    {
        void ClearIncomingBuffer();

        object Read();
        bool SendCommand(IExecutableCommand command);
        bool SendStopCommand(IExecutableCommand command);

        void ClosePort();
        string PortName { get; }

        /// <summary>
        /// is the port open?
        /// </summary>
        bool IsOpen { get; }
        bool Blocked { get; }
    }    
}
