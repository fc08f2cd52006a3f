using System;
using System.Text;
using CalveVan;

/// <summary>
/// Streams a byte array as uppercase hex chunks of at most chunkSize bytes each, keeping a checksum
/// of the whole array for the end of the transfer.
/// </summary>
public class HexDataTransmissionUtil
{
    private readonly byte[] data;
    private int offset;
    private readonly int chunkSize;
    private readonly uint checksum;

    /// <summary>
    /// Initializes a new instance of the HexDataTransmissionUtil class.
    /// </summary>
    /// <param name="data">The raw audio data as a byte array.</param>
    /// <param name="chunkSize">The maximum number of bytes per chunk.</param>
    public HexDataTransmissionUtil(byte[] data, int chunkSize)
    {
        // With null data the object stays empty: HasMoreChunks is false and the checksum is 0.
        if (data == null)
        {
            Utils.Log("Cannot send empty data", LogLevel.Warning);
            return;
        }

        this.data = data;
        this.chunkSize = chunkSize;
        this.offset = 0;
        this.checksum = ComputeChecksum(data);
    }

    /// <summary>
    /// Gets a value indicating whether there are more chunks available.
    /// </summary>
    public bool HasMoreChunks => data != null && offset < data.Length;

    /// <summary>
    /// Reads the next chunk of data and converts it to a hexadecimal string.
    /// </summary>
    /// <returns>A tuple containing the hexadecimal string representation of the chunk and the fraction of the data read so far.</returns>
    public (string Hex, double percentage) GetNextChunk()
    {
        if (!HasMoreChunks)
        {
            Utils.Log("Cannot send empty data", LogLevel.Warning);
            return (string.Empty, 0);
        }

        // The last chunk may be shorter than chunkSize. Each byte becomes two hex characters, so a
        // 100-byte chunk gives a 200-character string.
        int bytesToRead = Math.Min(chunkSize, data.Length - offset);
        byte[] chunk = new byte[bytesToRead];
        Array.Copy(data, offset, chunk, 0, bytesToRead);
        offset += bytesToRead;

        string hex = ConvertChunkToHex(chunk);
        // This is a fraction from 0 to 1 rather than a percent. For example, 300 of 1200 bytes
        // sent gives 0.25.
        double percentage = (double)offset / (double)data.Length;

        return (hex, percentage);
    }

    /// <summary>
    /// Gets the computed checksum for the entire data.
    /// </summary>
    public uint GetChecksum() => checksum;

    /// <summary>
    /// Computes a simple checksum by summing all bytes.
    /// </summary>
    private static uint ComputeChecksum(byte[] data)
    {
        uint checksum = 0;
        foreach (byte b in data)
        {
            // A plain sum of bytes that wraps past uint.MaxValue, so it only becomes inexact for
            // data larger than about 16 MB.
            checksum += b;
        }
        return checksum;
    }

    /// <summary>
    /// Converts a byte array into its hexadecimal representation.
    /// </summary>
    private static string ConvertChunkToHex(byte[] chunk)
    {
        StringBuilder sb = new StringBuilder(chunk.Length * 2);
        foreach (byte b in chunk)
        {
            sb.AppendFormat("{0:X2}", b);
        }
        return sb.ToString();
    }
}
