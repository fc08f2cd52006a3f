/*
 * Registers an audio effector through the "rAud" command, sending its identifier and hash. It then
 * accepts a reply starting with "sAud". GetRequestCommand supplies the request.
 * TryHandleDataResponse parses the status code into an I2SExportedAudioStatus and reports it for
 * the media effector.
 */
using CalveVan;

public class CommandIntent_RegisterAudioEffector :
    AbstractGetDataCommandIntent
{
    private const string SERIAL_API_REGISTER_AUDIO_EFFECTOR = "rAud";
    private const string SERIAL_API_I2S_AUD_STATUS_RESPONSE = "sAud";

#region public static constant string
    /// <summary>
    /// Display name of this command intent.
    /// </summary>
    public const string NAME = "Register Audio Effector";
#endregion

    private AudioEffectorHardwareConfiguration hardwareConfiguration;
    private BotMediaEffector mediaEffector;

    public override string UniqueCommandID => SERIAL_API_REGISTER_AUDIO_EFFECTOR;

    public CommandIntent_RegisterAudioEffector(
        AudioEffectorHardwareConfiguration hardwareConfiguration,
        BotMediaEffector mediaEffector)
    {
        this.hardwareConfiguration = hardwareConfiguration;
        this.mediaEffector = mediaEffector;
    }

    protected override IExecutableCommand GetRequestCommand()
    {
        return new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_REGISTER_AUDIO_EFFECTOR, hardwareConfiguration.GetIdentifier(), hardwareConfiguration.hash);
    }

    protected override string GetIntentName()
    {
        return NAME;
    }

    protected override bool TryHandleDataResponse(object response, ISerialControllerCallbacks callbacks)
    {
        // The response must be a string, otherwise the as-cast is null and Replace throws. Line
        // breaks are stripped before splitting, so "sAud,3\r\n" yields the fields "sAud" and "3".
        string responseStr = (response as string).Replace("\n","").Replace("\r", "");
        string[] splitParams = responseStr.Split(',','\n','\r');

        if (splitParams[0] != SERIAL_API_I2S_AUD_STATUS_RESPONSE)
        {
            return false;
        }

        if (splitParams.Length < 2)
        {
            Utils.Log("Invalid param count on i2s status response", LogLevel.Info);
            return false;
        }

        string statusStr = splitParams[1];
        int parsedValue;
        if (int.TryParse(statusStr, out parsedValue))
        {
            // Only codes 0 to 5 are cast to I2SExportedAudioStatus. For example, 6 is logged and
            // rejected.
            if (parsedValue < 0 || parsedValue > 5)
            {
                Utils.Log($"Unable to parse i2s status code {parsedValue}", LogLevel.Info);
                return false;
            }

            I2SExportedAudioStatus status = (I2SExportedAudioStatus)parsedValue;
            callbacks.OnReceivedAudioEffectorStatus(mediaEffector, status);
            return true;
        }
        else
        {
            Utils.Log($"Invalid i2s status code {statusStr}", LogLevel.Info);
            return false;
        }
    }
}
