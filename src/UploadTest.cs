/*
 * Uploads a compiled hex sketch to an Arduino Uno board through ArduinoUploader when Space is
 * pressed. The upload runs through StartCoroutineAsync, and its log lines go into QueueLogger's
 * thread-safe queue, which Update drains one line per frame into the Unity console.
 * ProgressReporter writes into that same queue, so progress and log lines appear in the order they
 * were enqueued.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using ArduinoUploader;
using ArduinoUploader.Hardware;
using CielaSpike;
using UnityEngine;

public class UploadTest : MonoBehaviour
{
    ArduinoSketchUploader uploader;
    Task uploadingTask;

    QueueLogger logger;
    System.IProgress<double> progress;

    void Start()
    {
    }

    void Update()
    {
        // Each press builds a fresh logger, reporter and uploader and starts another upload. The
        // earlier logger stops being drained once it is replaced.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            logger = new QueueLogger();
            progress = new ProgressReporter(logger);
            uploader = new ArduinoSketchUploader(new ArduinoSketchUploaderOptions()
            {
                FileName = Path.Combine(Application.streamingAssetsPath, "BottangoArduinoDriver.ino.hex"),
                PortName = "/dev/tty.usbserial-0001",
                ArduinoModel = ArduinoModel.UnoR3
            },logger,progress);
            this.StartCoroutineAsync(UploadSketch(), out uploadingTask);
        }

        if (logger != null)
        {
            // At most one message is logged per frame, so a burst of messages is printed over
            // several frames.
            if (logger.messages.TryDequeue(out var message))
            {
                Debug.Log(message);
            }
        }
    }

    IEnumerator UploadSketch()
    {
        Debug.Log("start");

        // "end" is logged once UploadSketch returns.
        uploader.UploadSketch();

        Debug.Log("end");

        yield return null;
    }

    private class QueueLogger : IArduinoUploaderLogger
    {
        public ConcurrentQueue<string> messages = new ConcurrentQueue<string>();

        public void Debug(string message)
        {
            messages.Enqueue(message);
        }

        public void Error(string message, Exception exception)
        {
            // The exception text follows the message with no separator.
            messages.Enqueue("ERR: " + message + exception.ToString());
        }

        public void Info(string message)
        {
            messages.Enqueue(message);
        }

        /// <summary>
        /// State changes are queued as text so they show up in the console alongside the other
        /// messages.
        /// </summary>
        public void SetState(State state)
        {
            messages.Enqueue("State: " +state.ToString());
        }

        public void Trace(string message)
        {
            messages.Enqueue(message);
        }

        public void Warn(string message)
        {
            messages.Enqueue("WARN: " + message);
        }
    }

    /// <summary>
    /// Writes straight to the Unity console instead of a queue, and drops state changes.
    /// </summary>
    private class UploadLogger : IArduinoUploaderLogger
    {
        public void Debug(string message)
        {
            UnityEngine.Debug.Log(message);
        }

        public void Error(string message, Exception exception)
        {
            UnityEngine.Debug.LogError(message + exception.ToString());
        }

        public void Info(string message)
        {
            UnityEngine.Debug.Log(message);
        }

        public void SetState(State state)
        {
        }

        public void Trace(string message)
        {
            UnityEngine.Debug.Log(message);
        }

        public void Warn(string message)
        {
            UnityEngine.Debug.LogWarning(message);
        }
    }

    private class ProgressReporter : System.IProgress<double>
    {
        QueueLogger logger;

        public ProgressReporter(QueueLogger logger)
        {
            this.logger = logger;
        }

        public void Report(double value)
        {
            logger.messages.Enqueue("progress: " + value.ToString());
        }
    }
}
