using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CalveVan
{
    /// <summary>
    /// Bridge to a device on the network. It listens on the local port given in its start
    /// arguments and talks to the device that connects there, with the same line framing as a
    /// serial port. Until a device is connected the bridge is blocked; when the device drops, the
    /// bridge is blocked and reads as not open until a device connects, and a device that
    /// reconnects replaces the old connection.
    /// </summary>
    public class NetworkedSerialBridge : ISerialBridge
    {
        private const int IdleWaitMS = 1;
        private const int WriteTimeoutMS = 1000;

        private readonly TcpListener listener;
        private readonly int port;
        private readonly string controllerName;
        private readonly CalveVanWireFormat.LineReader lines = new CalveVanWireFormat.LineReader();
        private readonly byte[] readBuffer = new byte[4096];
        private TcpClient client;
        private NetworkStream stream;
        private volatile bool closed;
        private volatile bool hungUp;

        public NetworkedSerialBridge(BridgeStartArguments_Networked startArguments, string controllerName)
        {
            if (startArguments == null || startArguments.port <= 0 || startArguments.port > 65535)
            {
                throw new ArgumentException("No valid network port given for controller " + controllerName);
            }
            this.controllerName = controllerName;
            port = startArguments.port;
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            Utils.Log("Listening for network device on port " + port + " for " + controllerName, LogLevel.Info);
        }

        public string PortName => port.ToString();

        public bool IsOpen => !closed && !hungUp;

        public bool Blocked
        {
            get
            {
                AcceptPendingClient();
                return client == null;
            }
        }

        public void ClearIncomingBuffer()
        {
            lines.Clear();
            if (stream != null)
            {
                while (stream.DataAvailable)
                {
                    stream.Read(readBuffer, 0, readBuffer.Length);
                }
            }
        }

        public object Read()
        {
            AcceptPendingClient();
            string line = lines.Next();
            if (line != null)
            {
                return line;
            }
            if (stream == null)
            {
                Thread.Sleep(IdleWaitMS);
                return null;
            }
            if (!stream.DataAvailable)
            {
                // A closed connection shows as readable with nothing to read.
                if (client.Client.Poll(0, SelectMode.SelectRead) && client.Client.Available == 0)
                {
                    DropDisconnectedClient();
                }
                Thread.Sleep(IdleWaitMS);
                return null;
            }
            int count = stream.Read(readBuffer, 0, readBuffer.Length);
            if (count <= 0)
            {
                DropDisconnectedClient();
                return null;
            }
            lines.Append(readBuffer, count);
            return lines.Next();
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
            if (command == null || stream == null || string.IsNullOrEmpty(command.Dump))
            {
                return false;
            }
            string text = command.Dump;
            Utils.Log(text, LogLevel.Outgoing);
            byte[] data = System.Text.Encoding.ASCII.GetBytes(CalveVanWireFormat.Frame(text));
            stream.Write(data, 0, data.Length);
            return true;
        }

        /// <summary>
        /// Takes a waiting connection; a newer connection replaces the current one, as a device
        /// that restarted connects again before the old socket times out.
        /// </summary>
        private void AcceptPendingClient()
        {
            if (closed || !listener.Pending())
            {
                return;
            }
            TcpClient newClient = listener.AcceptTcpClient();
            if (client != null)
            {
                Utils.Log("Network device reconnected on port " + port + "; replacing the old connection", LogLevel.Warning);
                DropClient();
            }
            client = newClient;
            client.NoDelay = true;
            stream = client.GetStream();
            stream.WriteTimeout = WriteTimeoutMS;
            lines.Clear();
            hungUp = false;
            Utils.Log("Network device connected from " + client.Client.RemoteEndPoint + " for " + controllerName, LogLevel.Info);
        }

        private void DropDisconnectedClient()
        {
            Utils.Log("Network device disconnected from port " + port + "; waiting for it to connect again", LogLevel.Warning);
            DropClient();
            hungUp = true;
        }

        private void DropClient()
        {
            stream?.Dispose();
            client?.Close();
            stream = null;
            client = null;
        }

        public void ClosePort()
        {
            closed = true;
            DropClient();
            listener.Stop();
            Utils.Log("Stopped listening on network port " + port + " for " + controllerName, LogLevel.Info);
        }
    }
}
