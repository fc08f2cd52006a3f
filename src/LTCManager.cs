/*
 * Reads LTC timecode from a microphone input and uses it to drive animation playback.
 * EnableExternalTimeTracking configures the timecode source from the saved LTCSettings and
 * attaches HandleCallback, which turns each decoded frame into milliseconds. Before playback
 * starts, three closely spaced frames are needed to seek and play. Once playing, three successive
 * out-of-tolerance frames cause a re-seek. Update pauses playback, or drops the pre-play frames
 * collected so far, when no frame has arrived for the freewheel time. HandleEvent adjusts the
 * shared flag fields on mode changes, jog completion and pause requests.
 */
using CalveVan;
using MinimizedTimeCode;
using System;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Options read from ProjectDefaults.Instance.defaults.ltcSettings each time they are used, so
/// edits take effect on the next frame or the next enable.
/// </summary>
public class LTCSettings
{
    /// <summary>
    /// Empty means unset; EnableExternalTimeTracking replaces it with the first listed microphone.
    /// </summary>
    public string lastDeviceName = string.Empty;
    public int channel = 0;
    public StandardFrameRate frameRate = StandardFrameRate.FPS30;
    /// <summary>
    /// Added in milliseconds to each decoded time; a negative value shifts the time earlier.
    /// </summary>
    public int offset = 0;
    /// <summary>
    /// Milliseconds without a decoded frame after which Update pauses timecode playback or discards
    /// the pre-play frames collected so far.
    /// </summary>
    public int freewheel = 200;
    /// <summary>
    /// Largest gap in milliseconds between player time and timecode before a frame counts toward a
    /// re-seek.
    /// </summary>
    public int maxDrift = 100;
    /// <summary>
    /// Copied into every seek event as its jog duration and jog wiggle.
    /// </summary>
    public int jogTime = 2000;
    public int jogWiggle = 500;
}

public class LTCManager : MonoBehaviour, IEventResponder
{
    /// <summary>
    /// Largest change in timecode milliseconds between successive pre-play frames for them to count
    /// toward starting play.
    /// </summary>
    private const int successiveMSToStart = 150;

    private static LTCManager _instance;
    public static LTCManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LTCManager>();
            }
            return _instance;
        }
    }

    [SerializeField] private MinimizedTimeCode.LtcTimecodeSource timeCodeSource;

    public bool externalTimeTrackingEnabled = false;

    /// <summary>
    /// Limits the modal about leaving Animate mode to one showing per entry into Animate mode;
    /// UIEvent_SetModeAnimate resets it.
    /// </summary>
    private bool outOfAnimateWarningShown = false;
    
    /// <summary>
    /// Number of consistent frames collected before play starts; 0 means no collection is in
    /// progress. lastPrePlayTime holds the previous frame's time.
    /// </summary>
    private int prePlayIndex = 0;
    private long lastPrePlayTime = 0;

    /// <summary>
    /// Consecutive frames beyond maxDrift during play; a single frame back in range clears it.
    /// </summary>
    private int inPlayDriftIndex = 0;

    /// <summary>
    /// SerialTime.Now when the last frame was decoded; Update measures the freewheel timeout from
    /// this value.
    /// </summary>
    private long timeOfLastFrame = 0;

    /// <summary>
    /// True from sending a seek until the player reports it began playing; drift checks are skipped
    /// meanwhile, so the jog toward the target is not counted as drift.
    /// </summary>
    private bool waitingForPreplayJog = false;

    private bool playBegan = false;

    /// <summary>
    /// Set when a pause is requested during timecode playback. Frames are then ignored but still
    /// refresh timeOfLastFrame, so timecode control returns only after the signal stops for the
    /// freewheel time and then starts again.
    /// </summary>
    private bool externalCancel = false;

    public void Awake()
    {
        // Decoding stays off until EnableExternalTimeTracking has set the device, rate and
        // channel.
        timeCodeSource.enabled = false;
    }
    public void Start()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }
    public void OnDestroy()
    {
        DisableExternalTimeTracking();
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void EnableExternalTimeTracking()
    {
        if (externalTimeTrackingEnabled)
        {
            return;
        }

        bool invalidAudioDevice = false;

        string[] microphoneDevices = UnityEngine.Microphone.devices;
        if (microphoneDevices.Length == 0)
        {
            invalidAudioDevice = true;
        }
        else
        {
            // The default device is written back into the project defaults, not only used for this
            // call.
            if (ProjectDefaults.Instance.defaults.ltcSettings.lastDeviceName == string.Empty)
            {
                ProjectDefaults.Instance.defaults.ltcSettings.lastDeviceName = microphoneDevices[0];
            }
            if (!microphoneDevices.ToList().Contains(ProjectDefaults.Instance.defaults.ltcSettings.lastDeviceName))
            {
                invalidAudioDevice = true;
            }
        }

        // Returns without changing any state, so tracking stays disabled and a later call checks
        // the devices again.
        if (invalidAudioDevice)
        {
            GenericModalData data = new GenericModalData(
            "Invalid time code audio device",
            "The currently selected audio device for external time syncronization is not available or unset. Please adjust in the hardware menu");
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(data));
            return;
        }

        timeCodeSource.SetDevice(ProjectDefaults.Instance.defaults.ltcSettings.lastDeviceName);
        timeCodeSource.SetFrameRate(ProjectDefaults.Instance.defaults.ltcSettings.frameRate);
        timeCodeSource.SetChannel(ProjectDefaults.Instance.defaults.ltcSettings.channel);
        // Device, rate and channel are applied while the source is disabled, and the callback is
        // attached before it is enabled again.
        timeCodeSource.enabled = false;
        Debug.Log("External Time Control Enabled on device " + ProjectDefaults.Instance.defaults.ltcSettings.lastDeviceName +
            " channel: " + ProjectDefaults.Instance.defaults.ltcSettings.channel + " frame rate: " + ProjectDefaults.Instance.defaults.ltcSettings.frameRate);
        timeCodeSource.FrameDecodedCallback += HandleCallback;
        timeCodeSource.enabled = true;
        externalTimeTrackingEnabled = true;
        EventsManager.Instance.SendEvent(new UIEvent_ExternalTimeTrackingEnabled());
    }

    public void DisableExternalTimeTracking()
    {
        if (!externalTimeTrackingEnabled)
        {
            return;
        }
        timeCodeSource.enabled = false;
        timeCodeSource.FrameDecodedCallback -= HandleCallback;
        externalTimeTrackingEnabled = false;
        EventsManager.Instance.SendEvent(new UIEvent_ExternalTimeTrackingDisabled());

        Debug.Log("External Time Control Disabled");
    }

    public void Update()
    {
        if (playBegan || prePlayIndex > 0)
        {
            long msSinceFrame = SerialTime.Now - timeOfLastFrame;
            if (msSinceFrame >= ProjectDefaults.Instance.defaults.ltcSettings.freewheel)
            {
                if (playBegan)
                {
                    // playBegan is cleared before RequestPause, so a pause-request event handled
                    // during that call does not set externalCancel.
                    playBegan = false;
                    inPlayDriftIndex = 0;
                    externalCancel = false;
                    AnimationManager.Instance.animationPlayer.RequestPause();
                    EventsManager.Instance.SendEvent(new UIEvent_ExternalTimeTrackingTimeEnded());
                    Debug.Log("Time Code Pause, no time code for " + msSinceFrame + "ms");
                }
                else if (prePlayIndex > 0)
                {
                    Debug.Log("Time out on preplay collection, reset to 0");
                    prePlayIndex = 0;
                    lastPrePlayTime = 0;
                }
            }
        }        
    }

    public void HandleCallback(Timecode timecode)
    {
        if (externalCancel)
        {
            timeOfLastFrame = SerialTime.Now;
            return;
        }

        // The configured StandardFrameRate is cast to the library's FrameRate to get the fps used
        // for converting frames.
        long timeInMS = TimeCodeToMs(timecode, ((MinimizedTimeCode.FrameRate)ProjectDefaults.Instance.defaults.ltcSettings.frameRate).AsFloat());
        timeInMS += ProjectDefaults.Instance.defaults.ltcSettings.offset;

        // Times past the clip end are clamped to it; for example, 12000 ms on a 10000 ms clip
        // becomes 10000.
        if (timeInMS > AnimationManager.Instance.selectedAnimationClip.DurationInMS)
        {
            timeInMS = AnimationManager.Instance.selectedAnimationClip.DurationInMS;
        }

        if (!playBegan)
        {
            // The mode is checked only before play begins. A frame received outside Animate mode
            // returns early, leaving the pre-play count and timeOfLastFrame unchanged.
            if (EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Animate)
            {
                if (!outOfAnimateWarningShown)
                {
                    GenericModalData data = new GenericModalData(
                    "External Time Control Only Enabled in Animate Mode",
                    "Please switch to Animate mode to control Bottango with external time control");
                    EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(data));
                    outOfAnimateWarningShown = true;
                }
                return;
            }

            prePlayIndex++;
            Debug.Log("External time start play frame recieved: " + timecode);
            Debug.Log("Collecting calls to begin, at index: " + prePlayIndex);

            // Trace: frames at 1000, 1033 and 1066 ms differ by 33 each, so the count reaches 3
            // and play starts on the third frame. A difference of 150 or more resets the count to
            // 0 without counting that frame, so the next frame begins a new run at 1.
            if (prePlayIndex == 1)
            {
                lastPrePlayTime = timeInMS;
            }
            else
            {
                if (Mathf.Abs(timeInMS - lastPrePlayTime) < successiveMSToStart)
                {
                    Debug.Log("Incrementing pre play calls");
                    lastPrePlayTime = timeInMS;
                }
                else
                {
                    Debug.Log("Too long delta between preplay calls, resetting to 0");
                    prePlayIndex = 0;
                    lastPrePlayTime = 0;
                }

                if (prePlayIndex >= 3)
                {
                    Debug.Log("Criteria to begin reached, start play.");

                    prePlayIndex = 0;
                    lastPrePlayTime = 0;

                    // playOnComplete makes the player jog to the timecode position and then play;
                    // waitingForPreplayJog holds off drift checks until it reports playing.
                    UIEvent_AttemptSetPlaytime seekEvent = new UIEvent_AttemptSetPlaytime(timeInMS, true);
                    seekEvent.playOnComplete = true;
                    seekEvent.isAPICalled = true;
                    seekEvent.setSeekJogDuration = ProjectDefaults.Instance.defaults.ltcSettings.jogTime;
                    seekEvent.setSeekJogWiggle = ProjectDefaults.Instance.defaults.ltcSettings.jogWiggle;

                    waitingForPreplayJog = true;

                    playBegan = true;
                    inPlayDriftIndex = 0;                    
                    EventsManager.Instance.SendEvent(seekEvent);
                    EventsManager.Instance.SendEvent(new UIEvent_ExternalTimeTrackingTimeBegan());
                }
            }
        }
        else if (!waitingForPreplayJog)
        {
            // Positive when the player is ahead. With maxDrift 100, a player at 5200 ms against a
            // timecode of 5000 ms gives 200, which counts one of the three frames needed.
            long msFromTimeCode = AnimationManager.Instance.animationPlayer.GetCurrentPlaytime() - timeInMS;
            if (Mathf.Abs(msFromTimeCode) > ProjectDefaults.Instance.defaults.ltcSettings.maxDrift)
            {
                inPlayDriftIndex++;

                Debug.Log("Potential drift: " + msFromTimeCode);
                Debug.Log("Collecting calls to initiate drift, index: " + inPlayDriftIndex);
                // Only the third consecutive frame triggers the re-seek; the counter is then
                // reset, so a further re-seek needs three more frames.
                if (inPlayDriftIndex == 3)
                {
                    Debug.Log("Drift / seek initated");

                    AnimationManager.Instance.animationPlayer.RequestPause();
                    UIEvent_AttemptSetPlaytime seekEvent = new UIEvent_AttemptSetPlaytime(timeInMS, true);
                    seekEvent.playOnComplete = true;
                    seekEvent.isAPICalled = true;
                    seekEvent.setSeekJogDuration = ProjectDefaults.Instance.defaults.ltcSettings.jogTime;
                    seekEvent.setSeekJogWiggle = ProjectDefaults.Instance.defaults.ltcSettings.jogWiggle;

                    waitingForPreplayJog = true;

                    playBegan = true;
                    inPlayDriftIndex = 0;                    
                    EventsManager.Instance.SendEvent(seekEvent);
                    EventsManager.Instance.SendEvent(new UIEvent_ExternalTimeTrackingDrifted());
                }
            }
            else if (inPlayDriftIndex > 0)
            {
                Debug.Log("returned to in param time, potential drift canceled");
                inPlayDriftIndex = 0;
            }
        }

        // Every frame that gets past the early returns refreshes the freewheel timer, whether
        // collecting, playing or checking drift.
        timeOfLastFrame = SerialTime.Now;
    }

    /// <summary>
    /// Frames are divided by the frame rate, and the other fields use fixed factors. At 30 fps,
    /// 01:02:03:15 gives 500 + 3000 + 120000 + 3600000 = 3723500 ms.
    /// </summary>
    private long TimeCodeToMs(Timecode timecode, float frameRate)
    {
        int hours;
        int minutes;
        int seconds;
        int frames;

        hours = timecode.Hours;
        minutes = timecode.Minutes;
        seconds = timecode.Seconds;
        frames = timecode.Frames;

        return (Convert.ToInt64(frames / frameRate * 1000) + Convert.ToInt64(seconds * 1000L) + Convert.ToInt64(minutes * 60 * 1000L) + Convert.ToInt64(hours * 60 * 60 * 1000L));
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_ClearForFileOpening clearForFileOpen:
                DisableExternalTimeTracking();
                break;

            case UIEvent_SetModeAnimate animateEvent:
                // Entering Animate mode again re-enables the warning and stops waiting for any
                // pending jog.
                outOfAnimateWarningShown = false;
                waitingForPreplayJog = false;
                break;

            case UIEvent_AnimationBeganPlaying animationBeganPlaying:
                // If a jog finishes after playBegan was cleared, by a timeout or a mode change,
                // the playback it started is paused.
                if (waitingForPreplayJog)
                {
                    waitingForPreplayJog = false;
                    if (!playBegan)
                    {
                        AnimationManager.Instance.animationPlayer.RequestPause();
                        Debug.Log("Preplay jog interrupted, canceling");
                    }
                }
                break;

            case UIEvent_AnimationPauseRequested animationCancelRequested:
                // Only pauses requested during timecode playback mark an external cancel.
                if (playBegan)
                {
                    externalCancel = true;
                }
                break;

            case UIEvent_SetModeConfigure configureEvent:
            case UIEvent_SetModeHardware hardwareEvent:
            case UIEvent_SetModeMedia mediaEvent:
                // Leaving Animate mode drops every pre-play, drift and cancel state. A jog still
                // running stays awaited until Animate mode is entered again, so the playback it
                // starts outside Animate mode is paused.
                prePlayIndex = 0;
                lastPrePlayTime = 0;
                inPlayDriftIndex = 0;
                timeOfLastFrame = 0;
                playBegan = false;
                externalCancel = false;
                break;

            default:
                break;
        }
    }

}
