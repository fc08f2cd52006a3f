// Stand-in for ArduinoUploader: the logger interface, upload states, options and board models.
using System;

namespace ArduinoUploader
{
    public enum State
    {
        Connecting,
        ResetWithInitialDataBaud,
        WaitingForInitialDataResponse,
        ResettingToUploadBaud,
        Erasing,
        Programing,
        Uploading,
        Completed,
        Failed,
        Error
    }

    public interface IArduinoUploaderLogger
    {
        void Error(string message, Exception exception);
        void Warn(string message);
        void Info(string message);
        void Debug(string message);
        void Trace(string message);
        void SetState(State state);
    }

    public class ArduinoUploaderException : Exception
    {
        public ArduinoUploaderException(string message) : base(message)
        {
        }

        public ArduinoUploaderException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class ArduinoSketchUploaderOptions
    {
        public string FileName { get; set; }
        public string PortName { get; set; }
        public Hardware.ArduinoModel ArduinoModel { get; set; }
    }
}

namespace ArduinoUploader.Hardware
{
    public enum ArduinoModel
    {
        Leonardo,
        Mega1284,
        Mega2560,
        Micro,
        NanoR3,
        UnoR3
    }
}

namespace ArduinoUploader.Hardware.Memory
{
    /// <summary>The flash of a board model: its size and the page size it is written in.</summary>
    public class FlashMemory
    {
        public FlashMemory(int size, int pageSize)
        {
            Size = size;
            PageSize = pageSize;
        }

        public int Size { get; }
        public int PageSize { get; }

        public static FlashMemory For(ArduinoModel model)
        {
            switch (model)
            {
                case ArduinoModel.Mega2560: return new FlashMemory(256 * 1024, 256);
                case ArduinoModel.Mega1284: return new FlashMemory(128 * 1024, 256);
                case ArduinoModel.Leonardo:
                case ArduinoModel.Micro: return new FlashMemory(32 * 1024, 128);
                default: return new FlashMemory(32 * 1024, 128);
            }
        }
    }
}
