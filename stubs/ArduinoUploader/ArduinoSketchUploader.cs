// Stand-in for ArduinoUploader: a board to flash is a device that is not here; the uploader reads and checks the Intel HEX sketch, opens the port, and reports the states and page progress of sending it; a failed upload is logged to its logger and thrown on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using ArduinoUploader.Hardware.Memory;

namespace ArduinoUploader
{
    public class ArduinoSketchUploader
    {
        private readonly ArduinoSketchUploaderOptions options;
        private readonly IArduinoUploaderLogger logger;
        private readonly IProgress<double> progress;

        public ArduinoSketchUploader(ArduinoSketchUploaderOptions options, IArduinoUploaderLogger logger = null, IProgress<double> progress = null)
        {
            this.options = options;
            this.logger = logger;
            this.progress = progress;
        }

        public void UploadSketch()
        {
            try
            {
                if (options == null || string.IsNullOrEmpty(options.FileName) || !File.Exists(options.FileName))
                    throw new ArduinoUploaderException("Sketch file not found: " + options?.FileName);
                if (string.IsNullOrEmpty(options.PortName))
                    throw new ArduinoUploaderException("No serial port given.");
                FlashMemory flash = FlashMemory.For(options.ArduinoModel);
                byte[] program = ReadIntelHex(File.ReadAllLines(options.FileName));
                if (program.Length > flash.Size)
                    throw new ArduinoUploaderException("Sketch of " + program.Length + " bytes does not fit the " + flash.Size + " byte flash.");

                logger?.Info("Uploading " + program.Length + " bytes to " + options.ArduinoModel + " on " + options.PortName);
                logger?.SetState(State.Connecting);
                try
                {
                    // This stub only opens the port and closes it again; no bytes reach the board.
                    // The library's uploader talks to the board's bootloader over this port.
                    using (SerialPort port = new SerialPort(options.PortName, 115200))
                    {
                        port.Open();
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
                {
                    throw new ArduinoUploaderException("Unable to open port " + options.PortName + ": " + e.Message, e);
                }
                logger?.SetState(State.WaitingForInitialDataResponse);
                logger?.SetState(State.ResettingToUploadBaud);
                logger?.SetState(State.Uploading);
                int pages = Math.Max(1, (program.Length + flash.PageSize - 1) / flash.PageSize);
                // This loop only logs and reports progress for each page, while the library writes
                // every page into the board's flash at this point.
                for (int page = 1; page <= pages; page++)
                {
                    logger?.Trace("Writing page " + page + " of " + pages);
                    progress?.Report((double)page / pages);
                }
                logger?.SetState(State.ResetWithInitialDataBaud);
                logger?.SetState(State.Completed);
            }
            catch (ArduinoUploaderException e)
            {
                logger?.Error(e.Message, e);
                throw;
            }
        }

        /// <summary>Reads Intel HEX records (data and end of file) into the program bytes, checking each checksum.</summary>
        private static byte[] ReadIntelHex(string[] lines)
        {
            var memory = new SortedDictionary<int, byte>();
            int baseAddress = 0;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0) continue;
                if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                    throw new ArduinoUploaderException("Not an Intel HEX line: " + line);
                byte[] bytes = new byte[(line.Length - 1) / 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    if (!byte.TryParse(line.Substring(1 + i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                        throw new ArduinoUploaderException("Bad hex digits: " + line);
                }
                int count = bytes[0];
                if (bytes.Length != count + 5) throw new ArduinoUploaderException("Wrong record length: " + line);
                byte sum = 0;
                foreach (byte b in bytes) sum += b;
                if (sum != 0) throw new ArduinoUploaderException("Checksum mismatch: " + line);
                int address = (bytes[1] << 8) | bytes[2];
                switch (bytes[3])
                {
                    case 0x00:
                        for (int i = 0; i < count; i++) memory[baseAddress + address + i] = bytes[4 + i];
                        break;
                    case 0x01:
                        return ToArray(memory);
                    case 0x02:
                        baseAddress = ((bytes[4] << 8) | bytes[5]) << 4;
                        break;
                    case 0x04:
                        baseAddress = ((bytes[4] << 8) | bytes[5]) << 16;
                        break;
                }
            }
            return ToArray(memory);
        }

        private static byte[] ToArray(SortedDictionary<int, byte> memory)
        {
            if (memory.Count == 0) throw new ArduinoUploaderException("The sketch holds no data.");
            int end = 0;
            foreach (int address in memory.Keys) end = Math.Max(end, address + 1);
            byte[] program = new byte[end];
            for (int i = 0; i < end; i++) program[i] = 0xFF;
            foreach (KeyValuePair<int, byte> pair in memory) program[pair.Key] = pair.Value;
            return program;
        }
    }
}
