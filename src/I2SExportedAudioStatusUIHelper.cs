/*
 * Pure lookups from an I2SExportedAudioStatus to a traffic-light color, a full explanatory
 * sentence and a short label, each done by a single switch with no shared state. The three methods
 * are independent, so a caller can use any of them for the same status. Only the full description
 * takes the media file name.
 */
using CalveVan;
using JalveVio.Bottango;

/// <summary>
/// meant to be a static class for getting the colors and descriptions of I2SExportedAudioStatus's
/// </summary>
public static class I2SExportedAudioStatusUIHelper
{
    /// <summary>
    /// Red covers states where the SD audio is unusable or cannot be checked: no card, a missing or
    /// bad file, no connection, or the event not live. Yellow covers states where the file's
    /// version is unknown or out of date, or the check is pending. Only Ready is green, and
    /// unlisted values fall back to red.
    /// </summary>
    public static StatusIndicatiorColor GetColorForStatus(I2SExportedAudioStatus status)
    {
        switch (status)
        {
            case I2SExportedAudioStatus.NoSdCard:
            case I2SExportedAudioStatus.NoFileOnSD:
            case I2SExportedAudioStatus.BadFileOnSD:
            case I2SExportedAudioStatus.DriverNotConnected:
            case I2SExportedAudioStatus.AudioNotLive:
                return StatusIndicatiorColor.Red;
            case I2SExportedAudioStatus.DriverListenOnlyAndNoStatus:
            case I2SExportedAudioStatus.NoHashMatchOnSD:
            case I2SExportedAudioStatus.NoLocalFile:
            case I2SExportedAudioStatus.NoHashFileOnSD:
            case I2SExportedAudioStatus.WaitingForSDStatus:
                return StatusIndicatiorColor.Yellow;
            case I2SExportedAudioStatus.Ready:
                return StatusIndicatiorColor.Green;
            default:
                return StatusIndicatiorColor.Red;

        }
    }

    /// <summary>
    /// fileName is inserted, inside quotes, only into the NoFileOnSD and NoHashMatchOnSD texts. For
    /// example, "intro.wav" yields audio file "intro.wav" was not able to be located. Unlisted
    /// statuses return an empty string, which callers can test for.
    /// </summary>
    public static string GetDescriptionForStatus(I2SExportedAudioStatus status, string fileName)
    {
      switch (status)
        {
            case I2SExportedAudioStatus.Ready:
                return "The SD card and required audio file was located by the hardware, and it is up to date with the latest version of the audio file.";
            case I2SExportedAudioStatus.NoSdCard:
                return "No SD card was found by the driver.";
            case I2SExportedAudioStatus.AudioNotLive:
                return "Set this audio event to \"LIVE\" to check on the status of the audio file on the driver.";
            case I2SExportedAudioStatus.DriverListenOnlyAndNoStatus:
                return "Set the driver back to \"Live Computer Control\" and not \"Play Exported Animations\" to check if the audio file on the SD card matches the version on this computer.";
            case I2SExportedAudioStatus.DriverNotConnected:
                return "To check the status of the audio file on the driver, first connect to it.";
            case I2SExportedAudioStatus.NoFileOnSD:
                return "An SD card was found by the driver, but the audio file \"" + fileName + "\" was not able to be located in the \"audio\" folder on the SD card.";
            case I2SExportedAudioStatus.NoHashFileOnSD:
                return "An SD card was found by the driver, but the audio file's hash code was not able to be located. Re-export if you're not sure you have the latest version of the audio on the SD card. . You will still be able to play the audio located on the SD card.";
            case I2SExportedAudioStatus.BadFileOnSD:
                return "An SD card was found by the driver, and the audio file was located, but it is corrupt and/or not able to be read.";
            case I2SExportedAudioStatus.WaitingForSDStatus:
                return "This audio event's driver has been connected to, and the application is waiting to get the status of the audio file on the SD card";
            case I2SExportedAudioStatus.NoHashMatchOnSD:
                // This text and the NoLocalFile and NoHashFileOnSD texts all state that playback
                // from the SD card still works, matching their yellow color.
                return "The SD card and required audio file \"" + fileName + "\" was located by the hardware, but the audio file does not match the latest version on this computer. You will still be able to play the audio located on the SD card.";
            case I2SExportedAudioStatus.NoLocalFile:
                return "The SD card and required audio file was located by the hardware, but the audio file is missing from this computer so Bottango cannot check if the audio file on the SD card matches the version on this computer. You will still be able to play the audio located on the SD card.";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Only seven statuses have a label. NoHashFileOnSD and NoLocalFile share one because in both
    /// the SD version cannot be compared with the local file. AudioNotLive, DriverNotConnected,
    /// DriverListenOnlyAndNoStatus, WaitingForSDStatus and any other value return an empty string.
    /// </summary>
    public static string GetShortDescriptionForStatus(I2SExportedAudioStatus status)
    {
        switch (status)
        {
            case I2SExportedAudioStatus.Ready:
                return "SD Ready";
            case I2SExportedAudioStatus.NoSdCard:
                return "No SD Card";
            case I2SExportedAudioStatus.NoFileOnSD:
                return "No SD Audio File";
            case I2SExportedAudioStatus.NoHashFileOnSD:
                return "Can't Check SD Update";
            case I2SExportedAudioStatus.BadFileOnSD:
                return "Bad SD Audio File";
            case I2SExportedAudioStatus.NoHashMatchOnSD:
                return "Audio Out Of Date";
            case I2SExportedAudioStatus.NoLocalFile:
                return "Can't Check SD Update";
            default:
                return string.Empty;
        }
    }
}
