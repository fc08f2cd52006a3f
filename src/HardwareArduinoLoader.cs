/*
 * Uploads driver firmware to a controller's board and relays the upload's log, state and progress
 * back to the UI on the main thread. Upload accepts one UploadConfig at a time, picks a firmware
 * file from StreamingAssets by board model, and starts either a serial sketch upload in a
 * background coroutine (UnoNano, Mega) or a HardwareESP32OTALoader (other models). The upload side
 * writes to concurrent queues in UploadLogger and ProgressReporter. Update drains those queues,
 * calls the config's callbacks, checks for an inactivity timeout and calls Complete, which clears
 * all upload state so the next Upload can start. GetUploadValidState separately tells whether a
 * controller can be uploaded to.
 */
using CalveVan;
using UnityEngine;
using ArduinoUploader;
using ArduinoUploader.Hardware;
using ArduinoUploader.Hardware.Memory;
using System.Collections.Concurrent;
using System;
using System.IO;
using System.Collections;
using CielaSpike;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango;

public class HardwareArduinoLoader : MonoBehaviour
{
    private static HardwareArduinoLoader _instance;

    public enum BoardModel { UnoNano, Mega, Bottango_Impulse, Bottango_Solar, Bottango_Nova }

    /// <summary>
    /// Only one of the two uploaders is set during an upload, chosen by board model.
    /// </summary>
    ArduinoSketchUploader arduinoUploader;
    HardwareESP32OTALoader esp32OTAUploader;

    /// <summary>
    /// Non-null only while an upload is active: Upload sets it and Complete clears it, so it also
    /// serves as the busy flag.
    /// </summary>
    public UploadConfig uploadConfig;

    /// <summary>
    /// Handle of the background coroutine, cancelled in Complete.
    /// </summary>
    Task uploadingTask;

    UploadLogger logger;
    ProgressReporter progress;

    public enum UploadValidState { CantUpload, MismatchOrUnknownVersion, CorrectVersion, Uploading }

    public static HardwareArduinoLoader Instance
    {
        get
        {
            // Found by a scene search on first access and cached; stays null if no such component
            // exists.
            if (_instance == null)
            {
                _instance = FindObjectOfType<HardwareArduinoLoader>();
            }

            return _instance;
        }
    }

    public class UploadConfig
    {
        public CalveVan.SerialController controller;
        public string port;
        public BoardModel model;
        public bool includePCA;
        public Action<State, CalveVan.SerialController> onStateChange;
        public State lastState;
        public Action<double, CalveVan.SerialController> onProgressUpdate;
        /// <summary>
        /// Seconds of real time with no log message, state change or progress item before Update
        /// fails the upload; lastUpdateTime is the clock it is measured against.
        /// </summary>
        public float timeOutTime = 5;

        public float lastUpdateTime;

        /// <summary>
        /// Set by HandleESP32Complete; Update sets this controller not live, then live again one
        /// second later.
        /// </summary>
        public CalveVan.SerialController restartingESP32;
        public bool disableRestartingESP32;
        public float restartAtTime;
        public void ClearCallbacks()
        {
            onStateChange = null;
            onProgressUpdate = null;
        }
        public void SetCallbacks(Action<State, CalveVan.SerialController> onStateChange, Action<double, CalveVan.SerialController> onProgressUpdate)
        {
            this.onStateChange = onStateChange;
            this.onProgressUpdate = onProgressUpdate;
        }
    }


    public void Upload(UploadConfig incomingConfig)
    {
        // Returns early without storing the incoming config, so its callbacks are never called and
        // the caller gets no sign beyond the log line.
        if(uploadConfig != null) {
            CalveVan.Utils.Log("WARN: can't start upload, already in progress", CalveVan.LogLevel.Info);
            return;
        }

        uploadConfig = incomingConfig;


        // configure
        logger = new UploadLogger();
        progress = new ProgressReporter();

        // Starts the inactivity clock now so the timeout counts from the start of the upload.
        uploadConfig.lastUpdateTime = Time.realtimeSinceStartup;

        string filePath = string.Empty;
        // includePCA matters only for UnoNano and Mega, where it selects the PCA hex build; the
        // other models have one .bin file each. A model outside the switch leaves the path empty.
        switch (uploadConfig.model) {
            case BoardModel.UnoNano:
                if (uploadConfig.includePCA) {
                    filePath = Path.Combine(Application.streamingAssetsPath, "BottangoArduinoDriverUnoPCA.ino.hex");
                }
                else {
                    filePath = Path.Combine(Application.streamingAssetsPath, "BottangoArduinoDriverUno.ino.hex");
                }
                break;
            case BoardModel.Mega:
                if (uploadConfig.includePCA) {
                    filePath = Path.Combine(Application.streamingAssetsPath, "BottangoArduinoDriverMegaPCA.ino.hex");
                }
                else {
                    filePath = Path.Combine(Application.streamingAssetsPath, "BottangoArduinoDriverMega.ino.hex");
                }
                break;
            case BoardModel.Bottango_Impulse:
                filePath = Path.Combine(Application.streamingAssetsPath, "BottangoArduinoDriver_Impulse.bin");
                break;
            case BoardModel.Bottango_Solar:
                filePath = Path.Combine(Application.streamingAssetsPath, "BottangoArduinoDriver_Solar.bin");
                break;
            case BoardModel.Bottango_Nova:
                filePath = Path.Combine(Application.streamingAssetsPath, "BottangoArduinoDriver_Nova.bin");
                break;
        }

        // Only the serial sketch path takes the controller off live before handing its port to the
        // uploader. Both paths set the status to Uploading and broadcast it so the UI can show it.
        if(uploadConfig.model == BoardModel.UnoNano || uploadConfig.model == BoardModel.Mega) {
            SerialCommsManager.Instance.SetControllerLive(uploadConfig.controller, false);
            SerialCommsManager.Instance.GetMetaDataForController(uploadConfig.controller).Status = SerialControllerStatus.Uploading;
            EventsManager.Instance.SendEvent(new UIEvent_ControllerStatusChanged(uploadConfig.controller, SerialCommsManager.Instance.GetMetaDataForController(uploadConfig.controller).Status));
            arduinoUploader = new ArduinoSketchUploader(new ArduinoSketchUploaderOptions
            {
                FileName = filePath,
                PortName = uploadConfig.port,
                ArduinoModel = uploadConfig.model == BoardModel.UnoNano ? ArduinoModel.UnoR3 : ArduinoModel.Mega2560
            }, logger, progress);

            // Runs UploadSketch as a background coroutine; results come back only through the
            // logger and progress queues, not through this call.
            this.StartCoroutineAsync(UploadSketch(), out uploadingTask);
        }
        else {
            SerialCommsManager.Instance.GetMetaDataForController(uploadConfig.controller).Status = SerialControllerStatus.Uploading;
            EventsManager.Instance.SendEvent(new UIEvent_ControllerStatusChanged(uploadConfig.controller, SerialCommsManager.Instance.GetMetaDataForController(uploadConfig.controller).Status));
            esp32OTAUploader = new HardwareESP32OTALoader(filePath, uploadConfig.controller, this, logger, progress);
            esp32OTAUploader.UploadFirmware();
        }

        


    }


    IEnumerator UploadSketch() {
        
        // The blocking upload runs here, inside the coroutine and off the main thread; the single
        // yield then ends the coroutine.
        arduinoUploader.UploadSketch();

        yield return null;
    }

    private void Update()
    {
        if (uploadConfig == null) {
            return;
        }

        // Restart in two steps: the first frame with the flag sets the controller not live and
        // schedules it one second of game time ahead (Time.time, unlike the real-time timeout
        // clock). For example, the flag is seen at Time.time 20.0, so restartAtTime is 21.0, and
        // the first frame at or after 21.0 sets it live and clears the fields. This lives on
        // uploadConfig, so it runs only while an upload is active.
        if(uploadConfig.restartingESP32 != null) {
            if (uploadConfig.disableRestartingESP32) {
                SerialCommsManager.Instance.SetControllerLive(uploadConfig.restartingESP32, false);
                uploadConfig.disableRestartingESP32 = false;
                uploadConfig.restartAtTime = Time.time + 1f;
            }
            if (Time.time >= uploadConfig.restartAtTime) {
                SerialCommsManager.Instance.SetControllerLive(uploadConfig.restartingESP32, true);
                uploadConfig.restartingESP32 = null;
                uploadConfig.restartAtTime = 0;
            }
        }

        if(logger != null) {
            string message;
            while (logger.messages.TryDequeue(out message))
            {
                // The prefixes come from UploadLogger: Error adds "ERR" and Warn adds "WARN";
                // anything else is logged as info.
                if (message.StartsWith("ERR"))
                {
                    CalveVan.Utils.Log(message, CalveVan.LogLevel.Error);
                }
                else if (message.StartsWith("WARN"))
                {
                    CalveVan.Utils.Log(message, CalveVan.LogLevel.Warning);
                }
                else {
                    CalveVan.Utils.Log(message, CalveVan.LogLevel.Info);
                }
                uploadConfig.lastUpdateTime = Time.realtimeSinceStartup;

            }

            State stateChange;
            while (logger.stateChanges.TryDequeue(out stateChange))
            {
                // lastState is recorded only when a callback is attached.
                if (uploadConfig.onStateChange != null)
                {
                    uploadConfig.onStateChange(stateChange, uploadConfig.controller);
                    uploadConfig.lastState = stateChange;
                }
                // Failed or Completed ends the upload at once; the return skips the progress queue
                // and the timeout check, and Complete drops the queues along with anything left in
                // them.
                if (stateChange == State.Failed || stateChange == State.Completed)
                {
                    Complete();
                    return;
                }
                uploadConfig.lastUpdateTime = Time.realtimeSinceStartup;
            }
        }
        

        if(progress != null) {
            double progressChange;
            while (progress.progressChanges.TryDequeue(out progressChange))
            {
                if (uploadConfig.onProgressUpdate != null)
                {
                    uploadConfig.onProgressUpdate(progressChange, uploadConfig.controller);
                }
                uploadConfig.lastUpdateTime = Time.realtimeSinceStartup;
            }
        }
        

        // check timeout
        if(Time.realtimeSinceStartup - uploadConfig.lastUpdateTime >= uploadConfig.timeOutTime) {
            LogManager.Instance.Log("Timed out attempting to upload driver to hardware. Did you select the right board type?", 0, uploadConfig.controller, LogLevel.Error);
            if (uploadConfig.onStateChange != null)
            {
                uploadConfig.onStateChange(State.Failed, uploadConfig.controller);
                uploadConfig.lastState = State.Failed;
            }
            Complete();
        }
    }

    /// <summary>
    /// Cancels the background task if there is one and releases every per-upload object; clearing
    /// uploadConfig lets Upload accept the next request.
    /// </summary>
    private void Complete() {
        if(uploadingTask != null) {
            uploadingTask.Cancel();
            uploadingTask = null;
        }
        logger = null;
        arduinoUploader = null;
        esp32OTAUploader = null;
        progress = null;
        uploadConfig = null;
    }

    /// <summary>
    /// Its methods may be called from the upload thread, hence the concurrent queues. Debug, Info
    /// and Trace are dropped. Error queues both a message and Failed, so any reported error ends
    /// the upload on the next Update.
    /// </summary>
    private class UploadLogger : IArduinoUploaderLogger
    {
        public ConcurrentQueue<string> messages = new ConcurrentQueue<string>();
        public ConcurrentQueue<State> stateChanges = new ConcurrentQueue<State>();
        public void Debug(string message)
        {
            
        }

        public void Error(string message, Exception exception)
        {
            messages.Enqueue("ERR: " + message + exception);
            SetState(State.Failed);
        }

        public void Info(string message)
        {
            
        }

        public void SetState(State state)
        {
            stateChanges.Enqueue(state);
        }

        public void Trace(string message)
        {
            
        }

        public void Warn(string message)
        {
            messages.Enqueue("WARN: " + message);
        }
    }

    /// <summary>
    /// Values are queued as reported and passed unchanged to onProgressUpdate in Update.
    /// </summary>
    private class ProgressReporter : IProgress<double>
    {
        public ConcurrentQueue<double> progressChanges = new ConcurrentQueue<double>();
        public void Report(double value)
        {
            progressChanges.Enqueue(value);
        }
    }

    /// <summary>
    /// Must be called while an upload is active, since it writes into uploadConfig; the actual
    /// restart happens in Update.
    /// </summary>
    internal void HandleESP32Complete(SerialController controller) {
        uploadConfig.restartingESP32 = controller;
        uploadConfig.disableRestartingESP32 = true;
    }

    /// <summary>
    /// Statuses not listed map to CantUpload. A driver in playback mode counts as correct only when
    /// its reported version equals "0.8.0d1", the version named in DriverStatusDescriptionUtil's
    /// BadVersion text. Handshake timeouts and BadVersion count as mismatch or unknown, and
    /// Connected counts as correct without a version check.
    /// </summary>
    public UploadValidState GetUploadValidState(CalveVan.SerialController controller) {
        SerialControllerMetaData metaData = SerialCommsManager.Instance.GetMetaDataForController(controller);
        SerialControllerStatus status = metaData.Status;
        UploadValidState valid = UploadValidState.CantUpload;

        switch (status) {
            case SerialControllerStatus.NotAcceptingCommands:
            case SerialControllerStatus.BridgeNotAcceptingCommands:
                if(metaData.DriverVersion == "0.8.0d1") {
                    valid = UploadValidState.CorrectVersion;
                }
                else {
                    valid = UploadValidState.MismatchOrUnknownVersion;
                }
                break;
            case SerialControllerStatus.HandshakeTimedOut:
            case SerialControllerStatus.HandshakeTimedOut_PeerSecondaryOpen:
            case SerialControllerStatus.BadVersion:
                valid = UploadValidState.MismatchOrUnknownVersion;
                break;
            case SerialControllerStatus.Connected:
                valid = UploadValidState.CorrectVersion;
                break;
            case SerialControllerStatus.Uploading:
                valid = UploadValidState.Uploading;
                break;
        }

        return valid;
    }
}
