using System.Threading;

namespace CalveVan
{
    /// <summary>
    /// Bridge with no hardware behind it: every command is written to the log and nothing is ever
    /// received.
    /// </summary>
    public class JustLogSerialBridge : ISerialBridge
    {
        private const int IdleWaitMS = 1;
        private volatile bool open = true;

        public string PortName => "log only";

        public bool IsOpen => open;

        public bool Blocked => false;

        public void ClearIncomingBuffer()
        {
        }

        public object Read()
        {
            // Nothing ever arrives; the short wait keeps the loop from spinning.
            Thread.Sleep(IdleWaitMS);
            return null;
        }

        public bool SendCommand(IExecutableCommand command)
        {
            if (command == null || !open)
            {
                return false;
            }
            Utils.Log(command.Dump, LogLevel.Outgoing);
            return true;
        }

        public bool SendStopCommand(IExecutableCommand command)
        {
            return SendCommand(command);
        }

        public void ClosePort()
        {
            open = false;
        }
    }
}
