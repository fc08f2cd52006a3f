/*
 * Reads a firmware file from disk and queues it as a priority flash command on a serial
 * controller, pausing that controller's time sync around the flash. Control comes back through a
 * callback that resumes time sync and hands the controller back to the source loader. A missing
 * file, an empty file or an exception while reading is logged, and the method returns without
 * touching the controller.
 */
using System;
using System.IO;
using ArduinoUploader;
using CalveVan;
using UnityEngine;

public class HardwareESP32OTALoader
{
    private readonly IProgress<double> _progress;
    private string firmwarePath;
    private SerialController controller;
    private HardwareArduinoLoader sourceLoader;
    
    public HardwareESP32OTALoader(string firmwarePath, SerialController controller, HardwareArduinoLoader sourceLoader, IArduinoUploaderLogger logger = null, IProgress<double> progress = null)
    {
        this.controller = controller;
        this.sourceLoader = sourceLoader;
        Logger = logger;
        _progress = progress;
        this.firmwarePath = firmwarePath;
    }

    /// <summary>
    /// Logger is static, so constructing any loader replaces the logger for all of them, and
    /// passing no logger sets it to null.
    /// </summary>
    internal static IArduinoUploaderLogger Logger { get; set; }

    public void UploadFirmware()
    {
        if (!System.IO.File.Exists(firmwarePath))
        {
            Utils.Log($"Firmware file not found at path: {firmwarePath}");
            return;
        }

        try
        {
            var firmwareBytes = System.IO.File.ReadAllBytes(firmwarePath);
        
            if (firmwareBytes == null || firmwareBytes.Length == 0)
            {
                Utils.Log("Firmware byte array is null or empty.");
                return;
            }
        
            Utils.Log($"Firmware loaded successfully. Size: {firmwareBytes.Length} bytes.");

            // The success flag is ignored: time sync resumes and the source loader is notified
            // whether or not the flash succeeded.
            System.Action<bool> afterFunction = success =>
            {
                controller.ResumeTimeSync();
                sourceLoader.HandleESP32Complete(controller);
            };
            CommandIntent_FlashFirmware flash = new CommandIntent_FlashFirmware(firmwareBytes, _progress, Logger, afterFunction);
            
            // Time sync is paused before the command is queued and is only resumed by the callback
            // above.
            controller.PauseTimeSync();
            controller.AddPriorityCommand(flash);
        }
        catch (Exception ex)
        {
            Utils.Log($"Exception while uploading firmware: {ex.Message}");
        }
    }
}
