/*
 * Supplies a chunked transfer's commands (a start command, one data command per string chunk, and
 * an end command with a checksum) plus TX and RX state switches.
 */
using CalveVan;
using JalveVio.Core.Events;
using UnityEngine;

public interface IChunkedBinaryTransferOwningIntent
{
    IExecutableCommand StartingCommand { get; }
    IExecutableCommand GetDataCommand(string dataChunk);
    IExecutableCommand GeEndCommand(uint transferChecksum);
    void SetTXState(bool on);
    void SetRXState(bool on);
}
