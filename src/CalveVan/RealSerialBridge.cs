using System;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace CalveVan
{
    /// <summary>
    /// Bridge over a local serial port. Opening happens in the constructor, so a missing or busy
    /// port throws there and the controller loop reports it as a fatal error.
    /// </summary>
    public class RealSerialBridge : ISerialBridge
    {
        private const int DefaultBaudRate = 115200;
        private const int ReadTimeoutMS = 50;
        private const int WriteTimeoutMS = 1000;

        private readonly SerialPort port;
        private readonly string controllerName;
        private readonly CalveVanWireFormat.LineReader lines = new CalveVanWireFormat.LineReader();

        public RealSerialBridge(BridgeStartArguments_Serial startArguments, string controllerName)
        {
            if (startArguments == null || string.IsNullOrEmpty(startArguments.portName))
            {
                throw new ArgumentException("No serial port given for controller " + controllerName);
            }
            this.controllerName = controllerName;
            int baudRate = startArguments.baudRate > 0 ? startArguments.baudRate : DefaultBaudRate;
            port = new SerialPort(startArguments.portName, baudRate, Parity.None, 8, StopBits.One)
            {
                Encoding = Encoding.ASCII,
                NewLine = CalveVanWireFormat.LINE_END.ToString(),
                ReadTimeout = ReadTimeoutMS,
                WriteTimeout = WriteTimeoutMS,
                DtrEnable = false,
                RtsEnable = false,
            };
            port.Open();
            Utils.Log("Opened serial port " + port.PortName + " at " + baudRate + " baud for " + controllerName, LogLevel.Info);
        }

        public string PortName => port.PortName;

        public bool IsOpen => port.IsOpen;

        public bool Blocked => false;

        /// <summary>
        /// Raising DTR resets many boards, which is used to retry a handshake that got no answer.
        /// A port without modem lines, or one whose device hung up, refuses it with a warning.
        /// </summary>
        public void SetDTR(bool enabled)
        {
            try
            {
                if (port.IsOpen)
                {
                    port.DtrEnable = enabled;
                }
            }
            catch (IOException e)
            {
                Utils.Log("Unable to set DTR on " + port.PortName + ": " + e.Message, LogLevel.Warning);
            }
        }

        public void ClearIncomingBuffer()
        {
            if (port.IsOpen)
            {
                port.DiscardInBuffer();
            }
            lines.Clear();
        }

        public object Read()
        {
            string line = lines.Next();
            if (line != null || !port.IsOpen)
            {
                return line;
            }
            if (port.BytesToRead > 0)
            {
                lines.Append(port.ReadExisting());
                return lines.Next();
            }
            return null;
        }

        public bool SendCommand(IExecutableCommand command)
        {
            return Write(command);
        }

        public bool SendStopCommand(IExecutableCommand command)
        {
            return Write(command);
        }

        private bool Write(IExecutableCommand command)
        {
            if (command == null || !port.IsOpen || string.IsNullOrEmpty(command.Dump))
            {
                return false;
            }
            string text = command.Dump;
            Utils.Log(text, LogLevel.Outgoing);
            // A TimeoutException here is left to the loop, which treats it as undeliverable.
            port.Write(CalveVanWireFormat.Frame(text));
            return true;
        }

        public void ClosePort()
        {
            try
            {
                if (port.IsOpen)
                {
                    SetDTR(false);
                    port.Close();
                    Utils.Log("Closed serial port " + port.PortName + " for " + controllerName, LogLevel.Info);
                }
            }
            finally
            {
                port.Dispose();
            }
        }
    }
}
