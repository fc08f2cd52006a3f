/*
 * Sends a byte array as a start command, a series of hex-encoded data chunks, and an end command
 * carrying a checksum, each step waiting for an "OK" before the next is issued.
 * ChunkedBinaryTransferProcessor keeps the step and the waitingOnOK flag. The owning intent builds
 * the actual commands and receives the tx and rx flags through SetTXState and SetRXState. The two
 * configuration classes carry link settings, some as delegates read on demand.
 */
using System;
using CalveVan;

public class ChunkedBinaryTransferProcessor
{
    enum TransferState
    {
        Start,
        Data,
        End
    }

    //compromise between keeping the number of iterations in a driver loop to a minimum and avioding weird Client/Arduino drops
    public const string BIN_START = "s";
    public const string BIN_DATA = "d";
    public const string BIN_END = "e";

    /// <summary>
    /// Chunk limit handed to HexDataTransmissionUtil when it splits the data.
    /// </summary>
    const int CHUNK_MAX = 64;

    bool waitingOnOK;
    TransferState transferState = TransferState.Start;

    System.IProgress<double> progress;

    IChunkedBinaryTransferOwningIntent owningIntent;
    HexDataTransmissionUtil hexDataUtil;

    public ChunkedBinaryTransferProcessor(IChunkedBinaryTransferOwningIntent owningIntent, System.IProgress<double> progress, byte[] data )
    {
        this.owningIntent = owningIntent;
        this.progress = progress;
        hexDataUtil = new HexDataTransmissionUtil(data, CHUNK_MAX);
    }

    /// <summary>
    /// Returns null while an OK is outstanding. It also returns null on the call that finds no
    /// chunks left, which only switches to End so the following call sends the end command.
    /// </summary>
    public IExecutableCommand GetNextExecutableCommand()
    {
        IExecutableCommand command = null;

        if (waitingOnOK)
        {
            return command;
        }

        if (transferState == TransferState.Start)
        {
            command = owningIntent.StartingCommand;

            waitingOnOK = true;
            owningIntent.SetRXState(false);
            progress.Report(0.1);
        }
        else if (transferState == TransferState.Data)
        {
            if (hexDataUtil.HasMoreChunks)
            {
                var (hexStr, donePercent) = hexDataUtil.GetNextChunk();

                command = owningIntent.GetDataCommand(hexStr);

                waitingOnOK = true;
                owningIntent.SetRXState(false);
                // A chunk fraction f is reported as f*0.8+0.1, so 0 maps to 0.1 and 1 maps to 0.9,
                // between the start report of 0.1 and the end report of 0.98.
                donePercent = (donePercent * 0.80f) + 0.10f;
                progress.Report(donePercent);
            }
            else
            {
                transferState = TransferState.End;
            }
        }
        else
        {
            command = owningIntent.GeEndCommand(hexDataUtil.GetChecksum());
            owningIntent.SetTXState(true);

            owningIntent.SetRXState(false);
            waitingOnOK = true;
            progress.Report(0.98);
        }

        return command;
    }
    public bool HandleResponse(object response)
    {
        if (waitingOnOK)
        {
            bool isWaiting;
            // Both results come from the same check, so ok and isWaiting always match. A reply
            // without "OK" leaves waitingOnOK set, and the same step is waited on again.
            bool ok = CalveVanCommandIntentBasicResponseHandler.ResponseIsReady(response, out isWaiting);
            if (isWaiting)
            {
                owningIntent.SetRXState(true);

                waitingOnOK = false;
                if (transferState == TransferState.Start)
                {
                    transferState = TransferState.Data;
                    return ok;
                }
                else if (transferState == TransferState.Data)
                {
                    // After the last chunk's OK the state moves straight to End, so no empty Data
                    // pass is needed.
                    if (!hexDataUtil.HasMoreChunks)
                    {
                        transferState = TransferState.End;
                        return ok;
                    }
                }
                else if (transferState == TransferState.End)
                {
                    progress.Report(1);
                }
            }

            return ok;
        }

        return false;
    }
}

public class CommandConfiguration_CalveVanAPI : ICommandConfiguration
{
    /// <summary>
    /// Delegate-typed members like this one are evaluated when read, so the value can be computed
    /// at that moment instead of stored.
    /// </summary>
    public Func<long> GetLastSyncTime;
    public int NowWiggleRoom { get { return 10; } }
    public int CurveMovementMultiplier { get; set; }
    public DriverSignalPrecision curveSignalPrecision { get; set; }
    public DriverCurveStrategy DriverCurveStrategy { get; set; }
    public bool allowInstantCurves { get; set; }
    public bool offsetCurvesFromLastSync { get; set; }
    public int InstantOnlyTargetHz { get; set; }
    public int MaxCurveLeadTimeMS { get; set; }
    public bool IncludeJITTimeStamps { get; set; }
    public Func<int> CurvesBufferSize { get; set; }
    public Func<int> MaxCommandLength { get; set; }
    public Func<bool> TrySyncronizeCurveWrites { get; set; }
}

public class CommandConfiguration_Dynamixel : ICommandConfiguration
{
    /// <summary>
    /// Fixed values for Dynamixel links: no curve lead time, a buffer of one, a maximum command
    /// length of 0, and TrySyncronizeCurveWrites always true.
    /// </summary>
    public int MaxCurveLeadTimeMS => 0;
    public Func<int> CurvesBufferSize => () => 1;
    public int InstantOnlyTargetHz { get; set; }
    public Func<int> MaxCommandLength => () => 0;
    public Func<bool> TrySyncronizeCurveWrites => () => true;
}
