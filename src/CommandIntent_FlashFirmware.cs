/*
 * Uploads a firmware image through the serial API's "ota" command in three phases: one start
 * message, one data message per chunk, and one end message that carries a checksum.
 * GetNextExecutableCommand emits at most one message per call and sets waitingOnOK. No further
 * message is built until HandleResponse clears that flag. HandleResponse moves flashState from
 * Start to Data, and from Data to End once no chunks remain. Progress is reported on a 0 to 1
 * scale, and onComplete(true) is raised from HandleResponse in the End state.
 */
using System;
using CalveVan;

public class CommandIntent_FlashFirmware :
    AbstractBaseCommandIntent
{
    /// <summary>
    /// Command id for the whole exchange. The three constants below are the phase tokens sent after
    /// it: start, data and end.
    /// </summary>
    private const string SERIAL_API_UPDATE_OTA = "ota";
    private const string SERIAL_API_UPDATE_OTA_START = "s";
    private const string SERIAL_API_UPDATE_OTA_DATA = "d";
    private const string SERIAL_API_UPDATE_OTA_END = "e";

#region public static constant string
    /// <summary>
    /// Display name of this command intent.
    /// </summary>
    public const string NAME = "Flash firmware over OTA";
#endregion

    /// <summary>
    /// Chunk limit handed to HexDataTransmissionUtil when it splits the firmware. Each data message
    /// carries one chunk.
    /// </summary>
    private const int CHUNK_MAX = 64;
    /// <summary>
    /// Current phase. HandleResponse advances it, apart from the Data-to-End switch in
    /// GetNextExecutableCommand when no chunks remain.
    /// </summary>
    private CommandIntent_FlashFirmware.FlashState flashState = FlashState.Start;
    private HexDataTransmissionUtil hexDataUtil;
    /// <summary>
    /// Set whenever a message is built and cleared only in HandleResponse. While it is true,
    /// GetNextExecutableCommand returns null, so only one message is outstanding at a time.
    /// </summary>
    private bool waitingOnOK = false;

    private IProgress<double> progress;
    private ArduinoUploader.IArduinoUploaderLogger logger;
    private Action<bool> onComplete;

    public override bool AllowTransmissionDuringRestrictedOutgoingBlock => true;

    public override bool AllowTransmissionDuringInvalidDriverVersionBlock => true;

    public CommandIntent_FlashFirmware(
        byte[] firmwareData,
        IProgress<double> progress,
        ArduinoUploader.IArduinoUploaderLogger logger,
        Action<bool> onComplete) : 
        base()
    {
        this.progress = progress;
        this.logger = logger;
        this.onComplete = onComplete;
        // The firmware bytes are given to the chunk source once, here. Chunks are then pulled from
        // it in order during the Data phase.
        this.hexDataUtil = new HexDataTransmissionUtil(firmwareData, CHUNK_MAX);
    }

    public override string UniqueCommandID => SERIAL_API_UPDATE_OTA;

    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        if (waitingOnOK)
        {
            return null;
        }

        IExecutableCommand executableCommand = null;
        // Any other communication type returns null, so the flash only runs over the serial,
        // networked and relay links.
        switch (communicationType)
        {
            case SerialCommunicationType.Serial:
            case SerialCommunicationType.NetworkedSockets:
            case SerialCommunicationType.Relay:
            {
                if (flashState == FlashState.Start)
                {
                    CalveVan.Utils.Log("Start OTA", CalveVan.LogLevel.Info);
                    logger.SetState(ArduinoUploader.State.Connecting);
                    executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_UPDATE_OTA, SERIAL_API_UPDATE_OTA_START);
                    waitingOnOK = true;
                    rxComplete = false;
                    // The start message reports 0.1, and the data phase fills the range from 0.1
                    // to 0.9.
                    progress.Report(.1);
                }
                else if (flashState == FlashState.Data)
                {
                    if (hexDataUtil.HasMoreChunks)
                    {
                        (string chunkData, double hexUploadProgress) = hexDataUtil.GetNextChunk();
                        executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_UPDATE_OTA, SERIAL_API_UPDATE_OTA_DATA, chunkData.ToString());
                        waitingOnOK = true;
                        rxComplete = false;

                        // Chunk progress in 0..1 is mapped into 0.1..0.9. For example, 0.25
                        // becomes 0.25*0.8+0.1 = 0.3, and the last chunk (1.0) gives 0.9.
                        hexUploadProgress = hexUploadProgress * .8f + .1f;
                        progress.Report(hexUploadProgress);
                    }
                    else
                    {
                        // No message is returned on this call. The end message with the checksum
                        // goes out on the next call.
                        flashState = FlashState.End;
                    }
                }
                else
                {
                    string checksumStr = hexDataUtil.GetChecksum().ToString();
                    executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_UPDATE_OTA, SERIAL_API_UPDATE_OTA_END, checksumStr);
                    // txComplete is set only here, so the intent counts as fully sent once the end
                    // message is built.
                    txComplete = true;
                    waitingOnOK = true;
                    rxComplete = false;
                    progress.Report(0.98);
                }
            }
            break;
        }

        return executableCommand;
    }

    public override bool HandleResponse(object response, ISerialControllerCallbacks callbacks)
    {
        if (rxComplete)
        {
            return false;
        }

        if (waitingOnOK)
        {
            bool hasErrorMsg = false;
            // ResponseIsReady returns whether the reply is OK and also fills hasErrorMsg. The
            // phase below only advances when that out flag is set, and the OK result is returned
            // in every branch.
            bool responseIsOk = CalveVanCommandIntentBasicResponseHandler.ResponseIsReady(response, out hasErrorMsg);
            if (hasErrorMsg)
            {
                rxComplete = true;
                waitingOnOK = false;

                if (flashState == FlashState.Start)
                {
                    flashState = FlashState.Data;
                    logger.SetState(ArduinoUploader.State.Erasing);
                    return responseIsOk;
                }
                else if (flashState == FlashState.Data)
                {
                    // After the reply to the last chunk, the phase becomes End, so the next call
                    // sends the checksum message.
                    if (!hexDataUtil.HasMoreChunks)
                    {
                        flashState = FlashState.End;
                    }
                    return responseIsOk;
                }
                else if (flashState == FlashState.End)
                {
                    rxComplete = true;
                    logger.SetState(ArduinoUploader.State.Programing);
                    // Progress is forced to 1 before onComplete(true) runs, so listeners see a
                    // finished bar when the callback fires.
                    progress.Report(1f);
                    onComplete(true);
                    return responseIsOk;
                }
            }
            return responseIsOk;

        }

        return false;
    }

    private enum FlashState
    {
        Start,
        Data,
        End
    }
}
