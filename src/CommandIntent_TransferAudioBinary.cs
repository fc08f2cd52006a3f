/*
 * Sends an audio byte array to the device as a chunked transfer over the command protocol. The
 * constructor hands the data, the progress reporter and this intent to a
 * ChunkedBinaryTransferProcessor, and both GetNextExecutableCommand and HandleResponse delegate to
 * it. The other public members, exposed through the owning-intent interface, build the start, data
 * and end commands and set the base class's txComplete and rxComplete flags.
 */
using System;
using UnityEngine;

public class CommandIntent_TransferAudioBinary : AbstractBaseCommandIntent, IChunkedBinaryTransferOwningIntent
{
    private const string SERIAL_API_AUDIO_BIN = "binA";
    public const string NAME = "Transfer Audio Binary";
    private string identifier;
    private ChunkedBinaryTransferProcessor chunkTransferProcessor;

    public override string UniqueCommandID => SERIAL_API_AUDIO_BIN;

    public override bool AllowTransmissionDuringRestrictedOutgoingBlock => false;

    /// <summary>
    /// Built fresh on each read from the stored identifier; with identifier clip the raw text is
    /// binA,s,clip.
    /// </summary>
    public IExecutableCommand StartingCommand => new ExecutableCommand_CalveVanAPI(
        NAME, this,
        SERIAL_API_AUDIO_BIN,
        "s",
        identifier
    );

    public CommandIntent_TransferAudioBinary(byte[] audioData, string identifier, IProgress<double> progress)
    {
        this.identifier = identifier;
        chunkTransferProcessor = new ChunkedBinaryTransferProcessor(this, progress, audioData);
    }

    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        return chunkTransferProcessor.GetNextExecutableCommand();
    }

    public override bool HandleResponse(object response, CalveVan.ISerialControllerCallbacks callbacks)
    {
        // Once the receive side is marked complete, later responses are refused and never reach
        // the processor.
        if (rxComplete)
        {
            return false;
        }
        return chunkTransferProcessor.HandleResponse(response);
    }

    public IExecutableCommand GetDataCommand(string dataChunk)
    {
        return new ExecutableCommand_CalveVanAPI(
            NAME, this,
            SERIAL_API_AUDIO_BIN,
            "d",
            dataChunk
        );
    }

    public IExecutableCommand GeEndCommand(uint transferChecksum)
    {
        return new ExecutableCommand_CalveVanAPI(
            NAME, this,
            SERIAL_API_AUDIO_BIN,
            "e",
            transferChecksum
        );
    }

    public void SetTXState(bool on)
    {
        txComplete = on;
    }

    public void SetRXState(bool on)
    {
        rxComplete = on;
    }
}
