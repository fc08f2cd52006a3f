/*
 * Tracks the project's audio and video media as a list of media effectors and builds the Unity
 * objects they play through. Audio files are loaded with UnityWebRequest into an AudioClip plus an
 * AudioSource, and videos into a VideoPlaybackMonobehaviour. Both kinds of component are attached
 * to one shared parent GameObject. Adding, re-pathing and removing media send UI events and
 * register undo command states. When a saved file is restored, each effector reports whether its
 * length changed, and keyframe lengths are refreshed once every effector has reported and the
 * file-opened event has arrived, in either order. The class also lends one microphone AudioSource
 * to several clients, keeps the last recording for export, and stores a master volume in player
 * prefs.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.Utility;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// Registered as an event responder in Awake, so HandleEvent receives the file opened and file
/// saved events that drive path updates and the deserialization length check.
/// </summary>
public class MediaManager : MonoBehaviour, IEventResponder, IMediaProvider
{
    /// <summary>
    /// Key for the master volume float stored through PlayerPrefsHelper; GetMasterVolume falls back
    /// to 1 when nothing is stored under it.
    /// </summary>
    private const string MASTER_VOLUME_KEY = "MASTER_VOLUME";

    private static MediaManager _instance;
    public static MediaManager Instance
    {
        get
        {
            // The scene is searched on the first access and the result is cached. Unity's
            // overloaded null check makes a destroyed instance count as null, so the next access
            // searches again and returns null if no MediaManager exists.
            if (_instance == null)
            {
                _instance = FindObjectOfType<MediaManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Clear and Awake assign a new list rather than emptying this one, so a reference taken
    /// earlier from GetAllMediaEffectors still holds the old effectors afterward.
    /// </summary>
    public List<BotMediaEffector> mediaEffectors { get; private set; }


    /// <summary>
    /// Filled only by RestoreMediaEffector when evaluateLength is true. It maps each restored
    /// effector to whether loading changed its length. Adding the same effector twice would throw,
    /// because Dictionary.Add rejects duplicate keys.
    /// </summary>
    private Dictionary<BotMediaEffector, bool> mediaEffectorsToLengthChangedAfterDeserialization = new Dictionary<BotMediaEffector, bool>();
    /// <summary>
    /// Holds one scrub-preview coroutine per audio effector, so a new scrub can stop the previous
    /// one before starting its own.
    /// </summary>
    private Dictionary<BotMediaEffector, Coroutine> scrubbingCoroutiones = new Dictionary<BotMediaEffector, Coroutine>();
    /// <summary>
    /// Clients currently sharing the microphone source. While the list is empty no microphone is
    /// checked out, and the next request starts a fresh recording.
    /// </summary>
    private List<IMicrophoneCheckOutClient> microphoneCheckOutClients = new List<IMicrophoneCheckOutClient>();

    #region Microphone
    private AudioSource spawnedMicAudioSource = null;
    private string trackedMicrophone = null;
    /// <summary>
    /// Sample position reported by Microphone.GetPosition just before the last recording was ended.
    /// </summary>
    private int lastRecordedSample = 0;
    /// <summary>
    /// Clip of the most recent finished recording, kept for ExportRecordedAudioClip. Each time the
    /// last client returns, the new clip replaces this one and the old one is destroyed.
    /// </summary>
    private AudioClip lastRecordedAudioClip = null;
    #endregion

    #region Unity Methods

    /// <summary>
    /// The list must exist before any event can arrive, so it is created before registering. The
    /// responder is registered with true here and with false in OnDestroy.
    /// </summary>
    private void Awake()
    {
        mediaEffectors = new List<BotMediaEffector>();
        EventsManager.Instance.RegisterResponder(this, true);
    }
    private void OnDestroy()
    {
        // During teardown EventsManager may already be gone, so deregistration only happens when
        // it still exists.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }
    #endregion Unity Methods

    #region Public Methods

    /// <summary>
    /// Turns off hardware playback before destroying each effector and skips null entries. No
    /// removal events are sent, no undo state is registered, and animation tracks are left
    /// untouched.
    /// </summary>
    public void Clear()
    {
        foreach (BotMediaEffector effector in mediaEffectors)
        {
            if (effector != null)
            {
                if(effector.playOnHardware)
                {
                    effector.DisablePlayOnHardware();
                }
                effector.Destroy();
            }
        }
        mediaEffectors = new List<BotMediaEffector>();
    }

    /// <summary>
    /// Every AudioSource and VideoPlaybackMonobehaviour created here is added as a component on
    /// this object, one component per loaded clip or video.
    /// </summary>
    [SerializeField] private GameObject mediaMonoBehvariourParent;
    /// <summary>
    /// Mixer group assigned as the output of microphone sources.
    /// </summary>
    [SerializeField] private UnityEngine.Audio.AudioMixerGroup micMixer;

    /// <summary>
    /// Returns without calling result when the file is missing, and the error callback is empty, so
    /// result is called only on success. The override source is handed on so that no new
    /// AudioSource is added for the export.
    /// </summary>
    public void GetAudioClipForVideoExport(MediaPath mediaPath, AudioSource overrideSource, System.Action<AudioClip> result)
    {
        if (!File.Exists(mediaPath.GetPath(true)))
        {
            return;
        }
        // Adapts the three-argument completion callback down to the clip that the caller wants.
        System.Action<AudioClip, AudioSource, MediaPath> onAudioClipFetched = (AudioClip clip, AudioSource soure, MediaPath path) =>
        {
            result(clip);
        };
        System.Action<string> onError = (string error) =>
        {
        };
        StartCoroutine(GetUnityAudioBehaviours(mediaPath, onAudioClipFetched, onError, overrideSource));
    }


    /// <summary>
    /// The effector is added to the list before loading starts, so the count check compares against
    /// every effector restored so far. Evaluation starts once each of them has reported once,
    /// whether it succeeded or failed.
    /// </summary>
    public void RestoreMediaEffector(BotMediaEffector mediaEffector, bool evaluateLength)
    {
        mediaEffectors.Add(mediaEffector);
        mediaEffector.InitAsRestored();

        if(mediaEffector is BotAudioEffector)
        {
            BotAudioEffector audioEffector = mediaEffector as BotAudioEffector;

            // On success, the effector takes the clip and source and returns whether its length
            // differs from the saved one. The UI is then told the effector exists.
            StartCoroutine(GetUnityAudioBehaviours(mediaEffector.mediaPath,
                (AudioClip audioClip, AudioSource audioSource, MediaPath path) =>
                {
                    bool lengthChanged = audioEffector.RecieveUnityAudioBehaviours(audioClip, audioSource, path);

                    EventsManager.Instance.SendEvent(new UIEvent_MediaEffectorAdded(audioEffector));

                    if (evaluateLength)
                    {
                        // When this report makes the two counts equal, all effectors are marked
                        // loaded. The evaluation still waits for deserializationComplete, which
                        // UIEvent_FileOpened sets.
                        mediaEffectorsToLengthChangedAfterDeserialization.Add(mediaEffector, lengthChanged);
                        if (mediaEffectorsToLengthChangedAfterDeserialization.Count == mediaEffectors.Count)
                        {
                            allEffectorsLoaded = true;
                            TryEvaluateDeserializationLength();
                        }
                    }
                },
                (string error) =>
                {
                    audioEffector.RecieveErrorOnClipAndSource(error);
                    if (evaluateLength)
                    {
                        // A failed load still counts as reported, with its length treated as
                        // unchanged, so one bad file does not block evaluation for the rest.
                        mediaEffectorsToLengthChangedAfterDeserialization.Add(mediaEffector, false);
                        if (mediaEffectorsToLengthChangedAfterDeserialization.Count == mediaEffectors.Count)
                        {
                            allEffectorsLoaded = true;
                            TryEvaluateDeserializationLength();
                        }
                    }
                }));
        }
        else if (mediaEffector is BotVideoEffector)
        {
            // Each video gets its own playback component on the shared parent. Configure checks
            // the path before any preparation.
            VideoPlaybackMonobehaviour videoPlayer = mediaMonoBehvariourParent.AddComponent<VideoPlaybackMonobehaviour>();
            MediaProviderValidMediaResult videoIsValid = videoPlayer.Configure(mediaEffector.mediaPath);

            if (videoIsValid.isValid)
            {
                StartCoroutine(PrepareVideoPlayer(videoPlayer, (VideoPlaybackMonobehaviour player) =>
                {
                    // On the success path the effector receives the prepared player with false and
                    // an empty error string. The invalid branch below passes true and the error
                    // text instead.
                    bool lengthChanged = (mediaEffector as BotVideoEffector).UpdateVideoPlayer(videoPlayer, mediaEffector.mediaPath, false, "");
                    

                    if (evaluateLength)
                    {
                        mediaEffectorsToLengthChangedAfterDeserialization.Add(mediaEffector, lengthChanged);
                        if (mediaEffectorsToLengthChangedAfterDeserialization.Count == mediaEffectors.Count)
                        {
                            allEffectorsLoaded = true;
                            TryEvaluateDeserializationLength();
                        }
                    }
                }));
            }
            else
            {
                (mediaEffector as BotVideoEffector).RecieveErrorOnVideo(videoIsValid.errorString);
                (mediaEffector as BotVideoEffector).UpdateVideoPlayer(videoPlayer, mediaEffector.mediaPath, true, videoIsValid.errorString);

                // An invalid video also counts as reported and unchanged, so evaluation can still
                // proceed.
                if (evaluateLength)
                {
                    mediaEffectorsToLengthChangedAfterDeserialization.Add(mediaEffector, false);
                    if (mediaEffectorsToLengthChangedAfterDeserialization.Count == mediaEffectors.Count)
                    {
                        allEffectorsLoaded = true;
                        TryEvaluateDeserializationLength();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Set by UIEvent_FileOpened. Together with allEffectorsLoaded it gates
    /// TryEvaluateDeserializationLength.
    /// </summary>
    private bool deserializationComplete = false;
    /// <summary>
    /// Set once every restored effector has reported, by success or by error.
    /// </summary>
    private bool allEffectorsLoaded = false;
    /// <summary>
    /// Makes the keyframe length refresh run at most once.
    /// </summary>
    private bool lengthEvaluationAfterDeserialzitionComplete = false;
    /// <summary>
    /// Overwritten by each AddMediaFromPath call and invoked only from
    /// FinishAddAudioEffectorFromPath.
    /// </summary>
    private System.Action externalOnAddMediaComplete;

    /// <summary>
    /// A path equal to an existing effector's path is rejected with a modal. Only the audio branch
    /// ends up invoking onComplete, after the effector is added. The video branch and the error
    /// branches do not call it.
    /// </summary>
    public void AddMediaFromPath(MediaPath mediaPath, System.Action onComplete)
    {
        foreach (BotMediaEffector effector in mediaEffectors)
        {
            if (effector.mediaPath == mediaPath)
            {
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(
                    new GenericModalData("Media Already Exists",
                         "An imported media already exists that has this path.")));

                return;
            }
        }
        externalOnAddMediaComplete = onComplete;

        // Media types other than Audio and Video match no case, so nothing happens for them.
        switch (mediaPath.GetMediaType())
        {
            case MediaPath.MediaType.Audio:
                // FinishAddAudioEffectorFromPath builds the effector once the clip and source
                // exist. Errors only show a modal.
                StartCoroutine(GetUnityAudioBehaviours(mediaPath, FinishAddAudioEffectorFromPath, (string error) =>
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(
                        new GenericModalData("Error creating audio track", error)));
                }));
                break;
            case MediaPath.MediaType.Video:
                // The effector is created only after the player is prepared. Once created, it is
                // added, announced and registered with undo in a single step.
                VideoPlaybackMonobehaviour videoPlayer = mediaMonoBehvariourParent.AddComponent<VideoPlaybackMonobehaviour>();
                MediaProviderValidMediaResult videoIsValid = videoPlayer.Configure(mediaPath);

                if (videoIsValid.isValid)
                {
                    StartCoroutine(PrepareVideoPlayer(videoPlayer, (VideoPlaybackMonobehaviour player) =>
                    {
                        BotVideoEffector videoEffector = new BotVideoEffector(player, mediaPath);
                        mediaEffectors.Add(videoEffector);

                        EventsManager.Instance.SendEvent(new UIEvent_MediaEffectorAdded(videoEffector));
                        StudioUndo.Instance.RegisterCommandState(new MediaEffectorCreatedCommandState(videoEffector));
                    }));
                }
                else
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(
                        new GenericModalData("Error creating video track", videoIsValid.errorString)));

                }

                break;
        }
    }

    /// <summary>
    /// Calls Prepare, then polls Prepared() once per frame and hands the same player to the
    /// callback when it returns true.
    /// </summary>
    private IEnumerator PrepareVideoPlayer(VideoPlaybackMonobehaviour player, System.Action<VideoPlaybackMonobehaviour> onPrepareVideoComplete)
    {
        player.Prepare();

        while (!player.Prepared())
        {
            yield return null;
        }

        onPrepareVideoComplete(player);
    }

    /// <summary>
    /// Runs only when the new path exists; otherwise the coroutine ends without calling back. After
    /// preparation the effector's error state is cleared before the callback runs.
    /// </summary>
    private IEnumerator UpdateVideoPlayer(BotVideoEffector effector, MediaPath mediaPath, System.Action<BotVideoEffector> onPrepareVideoComplete)
    {
        if (mediaPath.Exists())
        {
            effector.videoPlayback.UpdateMediaPath(mediaPath);

            while (!effector.videoPlayback.Prepared())
            {
                yield return null;
            }
            effector.hasError = false;
            effector.errorString = "";
            onPrepareVideoComplete(effector);
        }
    }

    /// <summary>
    /// The extension is compared exactly with the lowercase literals ".ogg" and ".wav"; any other
    /// value reports an error and stops. A successful load always ends in onComplete, except when
    /// an effector already owns the loaded clip and no override source is given. In that case no
    /// source is created and neither callback runs.
    /// </summary>
    private IEnumerator GetUnityAudioBehaviours(MediaPath path, System.Action<AudioClip, AudioSource, MediaPath> onComplete, System.Action<string> onError, AudioSource overrideSource = null)
    {
        AudioType audioType = AudioType.UNKNOWN;
        string extension = path.GetExtension();
        if (extension == ".ogg")
        {
            audioType = AudioType.OGGVORBIS;
        }
        else if (extension == ".wav")
        {
            audioType = AudioType.WAV;
        }
        else
        {
            onError("The extension of the file must be .OGG or .WAV");
            yield break;
        }

        string url = "file://" + path.GetPath(true);
        using (var www = UnityWebRequestMultimedia.GetAudioClip(url, audioType))
        {

            yield return www.SendWebRequest();
            // The path object is concatenated through its string conversion into the error text.
            if (www.result != UnityWebRequest.Result.Success)
            {
                onError("Unable to locate audio file at path: " + path);
            }
            else
            {
                // Exception warnings are suppressed while the clip is decoded. Each exit path
                // below turns them back on before leaving.
                EventsManager.Instance.SendEvent(new UIEvent_SupressExceptionWarnings(true));
                AudioClip clip = null;

                try
                {
                    clip = DownloadHandlerAudioClip.GetContent(www);
                }
                catch (System.Exception)
                {
                    onError("Cannot parse audio file. Are you sure it's actually an .OGG or .WAV file?");
                    EventsManager.Instance.SendEvent(new UIEvent_SupressExceptionWarnings(false));
                    yield break;
                }

                // A clip that decodes without throwing but is not fully Loaded is treated as the
                // same parse failure.
                if (clip == null || clip.loadState != AudioDataLoadState.Loaded)
                {
                    onError("Cannot parse audio file. Are you sure it's actually an .OGG or .WAV file?");
                    EventsManager.Instance.SendEvent(new UIEvent_SupressExceptionWarnings(false));
                    yield break;
                }

                EventsManager.Instance.SendEvent(new UIEvent_SupressExceptionWarnings(false));
                AudioSource audioSource = null;

                // An override source takes priority. Otherwise a new AudioSource is added only
                // when no existing audio effector already holds this exact clip.
                if (overrideSource != null)
                {
                    audioSource = overrideSource;
                }
                else if (GetAudioEffectorForAudioClip(clip) == null)
                {
                    audioSource = mediaMonoBehvariourParent.AddComponent<AudioSource>();
                }

                if (audioSource != null)
                {
                    // A spatialBlend of 0 plays the source as 2D, and playback waits for an
                    // explicit Play call.
                    audioSource.spatialBlend = 0;
                    audioSource.clip = clip;
                    audioSource.playOnAwake = false;

                    onComplete(clip, audioSource, path);
                }
            }
        }


    }

    /// <summary>
    /// Registers the effector and its undo state before invoking the caller's callback. The stored
    /// callback is not cleared afterward, so it stays until the next AddMediaFromPath.
    /// </summary>
    private void FinishAddAudioEffectorFromPath(AudioClip clip, AudioSource audioSource, MediaPath path)
    {
        BotAudioEffector effector = new BotAudioEffector(clip, audioSource, path);
        mediaEffectors.Add(effector);

        EventsManager.Instance.SendEvent(new UIEvent_MediaEffectorAdded(effector));
        StudioUndo.Instance.RegisterCommandState(new MediaEffectorCreatedCommandState(effector));

        if(externalOnAddMediaComplete is not null)
        {
            externalOnAddMediaComplete.Invoke();
        }
    }

    /// <summary>
    /// Searches linearly and returns the first audio effector whose clip is the same object
    /// reference, or null if none matches.
    /// </summary>
    BotAudioEffector GetAudioEffectorForAudioClip(AudioClip clip)
    {
        foreach (BotMediaEffector effector in mediaEffectors)
        {
            if (effector is BotAudioEffector && ((effector as BotAudioEffector).audioClip == clip))
            {
                return effector as BotAudioEffector;
            }
        }
        return null;
    }

    /// <summary>
    /// Audio scrubs play only when the target has a parent keyframe. Any running preview is stopped
    /// first, the driver is stopped and moved to the target, and then it plays for 0.1 seconds.
    /// Video effectors jump straight to the scrubbed frame with no timed playback.
    /// </summary>
    public void PlayScrubPreview(IAnimatableDriverTarget driverTarget)
    {
        MediaDriverTarget mediaDriverTarget = driverTarget as MediaDriverTarget;
        BotMediaEffector effector = driverTarget.GetAnimatableDriver().GetAnimatable() as BotMediaEffector;

        if(effector is BotAudioEffector)
        {
            if (mediaDriverTarget.parentKeyframe != null)
            {
                if(scrubbingCoroutiones.ContainsKey(effector))
                {
                    StopCoroutine(scrubbingCoroutiones[effector]);
                }
                (driverTarget.GetAnimatableDriver() as BotMediaAnimatableDriver).HandleStop();
                driverTarget.GetAnimatableDriver().ExpressTarget(driverTarget);
                // Each call restarts a fresh 0.1 second window, so dragging continuously produces
                // a series of short audio bursts, each cutting off the previous one.
                scrubbingCoroutiones[effector] = StartCoroutine(DriveScrubPreview(driverTarget.GetAnimatableDriver() as BotMediaAnimatableDriver, 0.1f));
            }
        }
        else if(effector is BotVideoEffector)
        {
            (driverTarget.GetAnimatableDriver() as BotVideoAnimatableDriver).ExpressScrub(driverTarget);
        }
    }

    /// <summary>
    /// Starts playback through UpdatePlayStatus, then stops it after the given duration.
    /// WaitForSeconds counts scaled time.
    /// </summary>
    private IEnumerator DriveScrubPreview(BotMediaAnimatableDriver mediaDriver, float duration)
    {
        mediaDriver.UpdatePlayStatus();
        yield return new WaitForSeconds(duration);
        mediaDriver.HandleStop();
    }

    /// <summary>
    /// Does nothing until both flags are set, and nothing once it has run. For each effector whose
    /// length changed, every keyframe on its track in every animation clip recomputes its length.
    /// Clips without a track for that effector are skipped.
    /// </summary>
    private void TryEvaluateDeserializationLength()
    {
        if (lengthEvaluationAfterDeserialzitionComplete)
        {
            return;
        }

        if (allEffectorsLoaded && deserializationComplete)
        {
            foreach (KeyValuePair<BotMediaEffector, bool> kvp in mediaEffectorsToLengthChangedAfterDeserialization)
            {
                if (kvp.Value)
                {
                    foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
                    {
                        BotAnimationTrack track = clip.GetAnimationTrackForAnimatable(kvp.Key);
                        if (track != null)
                        {
                            foreach (BotKeyframe keyframe in track.GetAllKeyframes())
                            {
                                (keyframe as MediaKeyframe).UpdateLength();
                            }
                        }
                    }
                }
            }
            lengthEvaluationAfterDeserialzitionComplete = true;
        }
    }

    /// <summary>
    /// A file opened event marks deserialization done and may trigger the length refresh. Then,
    /// like a save, it updates each media path for the save file's directory.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_FileOpened)
        {
            deserializationComplete = true;
            TryEvaluateDeserializationLength();
            foreach (BotMediaEffector effector in mediaEffectors)
            {
                effector.mediaPath.UpdatePathOnSaveFileChangedDirectory();
            }
        }
        else if (baseEvent is UIEvent_FileSaved)
        {
            foreach (BotMediaEffector effector in mediaEffectors)
            {
                effector.mediaPath.UpdatePathOnSaveFileChangedDirectory();
            }
        }
    }

    /// <summary>
    /// Returns the first effector whose path compares equal to the given one, or null when none
    /// does.
    /// </summary>
    public BotMediaEffector GetMediaEffectorForPath(MediaPath path)
    {
        foreach (BotMediaEffector mediaEffector in mediaEffectors)
        {
            if (mediaEffector.mediaPath == path)
            {
                return mediaEffector;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds a new list of paths each call, in the same order as mediaEffectors.
    /// </summary>
    public List<MediaPath> GetAllMedia()
    {
        List<MediaPath> allMedia = new List<MediaPath>();
        foreach (BotMediaEffector mediaEffector in mediaEffectors)
        {
            allMedia.Add(mediaEffector.mediaPath);
        }
        return allMedia;
    }

    /// <summary>
    /// Keeps only paths whose media type is in validTypes. An empty validTypes gives an empty
    /// result.
    /// </summary>
    public List<MediaPath> GetAllMediaOfType(List<MediaPath.MediaType> validTypes)
    {
        List<MediaPath> allMedia = new List<MediaPath>();
        foreach (BotMediaEffector mediaEffector in mediaEffectors)
        {
            if (validTypes.Contains(mediaEffector.mediaPath.GetMediaType()))
            {
                allMedia.Add(mediaEffector.mediaPath);
            }
        }
        return allMedia;
    }

    /// <summary>
    /// Returns the live list itself, so changes made by a caller change the manager's own list.
    /// </summary>
    public List<BotMediaEffector> GetAllMediaEffectors()
    {
        return mediaEffectors;
    }

    /// <summary>
    /// Takes the effector's stored error state rather than checking the file again, and reports
    /// valid when hasError is false.
    /// </summary>
    public MediaProviderValidMediaResult MediaIsValid(MediaPath mediaPath)
    {
        var effector = GetMediaEffectorForPath(mediaPath);

        return new MediaProviderValidMediaResult(!effector.hasError, effector.errorString);
    }

    /// <summary>
    /// Loads or prepares the new media first and changes the effector only in the success callback.
    /// The command state is built before the effector changes, so it captures the state from before
    /// the change. Its newPath is set afterward, and undo registration is optional.
    /// </summary>
    public void UpdateMediaPath(MediaPath originalPath, MediaPath newPath, bool registerCommand, System.Action onComplete)
    {
        BotMediaEffector effector = GetMediaEffectorForPath(originalPath);
        if (effector is BotAudioEffector)
        {
            BotAudioEffector audioEffector = effector as BotAudioEffector;

            StartCoroutine(GetUnityAudioBehaviours(newPath,
                (AudioClip audioClip, AudioSource audioSource, MediaPath path) =>
                {
                    MediaEffectorPathChangedCommandState commandState = new MediaEffectorPathChangedCommandState(audioEffector);
                    // The length-changed result returned here is not used on this path.
                    audioEffector.RecieveUnityAudioBehaviours(audioClip, audioSource, path);
                    commandState.newPath = newPath;

                    EventsManager.Instance.SendEvent(new UIEvent_MediaPathChanged(originalPath, newPath, this));
                    if (registerCommand)
                    {
                        StudioUndo.Instance.RegisterCommandState(commandState);
                    }

                    if (onComplete != null)
                    {
                        onComplete();
                    }
                },
                (string error) =>
                {
                    // A load failure only shows a modal. The effector keeps its old path and
                    // onComplete is not called.
                    EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(
                        new GenericModalData("Error importing media: ", error)));
                }));

        }
        else if (effector is BotVideoEffector)
        {
            BotVideoEffector videoEffector = effector as BotVideoEffector;
            // A missing file shows a modal, but the coroutine still starts. UpdateVideoPlayer then
            // ends without calling back, because the path does not exist.
            if (!newPath.Exists())
            {
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(
                    new GenericModalData("Error importing media: ", "No video file at path")));
            }

            StartCoroutine(UpdateVideoPlayer(videoEffector, newPath, (BotVideoEffector returnEffector) =>
            {
                // As in the audio branch, the command state is created before UpdateMediaPath so
                // it records the state from before the change.
                MediaEffectorPathChangedCommandState commandState = new MediaEffectorPathChangedCommandState(videoEffector);

                videoEffector.UpdateMediaPath(newPath);

                commandState.newPath = newPath;

                EventsManager.Instance.SendEvent(new UIEvent_MediaPathChanged(originalPath, newPath, this));
                if (registerCommand)
                {
                    StudioUndo.Instance.RegisterCommandState(commandState);
                }
                
                if(onComplete != null)
                {
                    onComplete();
                }
            }));
        }
    }

    /// <summary>
    /// The effector is destroyed and removed from the list, and its control maps and reference
    /// links are cleared in every case. Animation tracks are removed from the animation, and the
    /// removal event is sent, only when registerCommandState is true. All undo pieces are grouped
    /// into one command.
    /// </summary>
    public void RemoveMedia(MediaPath mediaPath, bool registerCommandState)
    {
        BotMediaEffector mediaEffector = GetMediaEffectorForPath(mediaPath);

        if (mediaEffector != null)
        {
            if (mediaEffector.playOnHardware)
            {
                mediaEffector.DisablePlayOnHardware();
            }
            mediaEffector.Destroy();
        }

        mediaEffectors.Remove(mediaEffector);

        List<BotAnimationTrack> associatedTracks = new List<BotAnimationTrack>();

        foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
        {
            foreach( BotAnimationTrack track in clip.animationTracks)
            {
                // Tracks are matched by reference to the effector and gathered across all clips
                // without duplicates.
                if (track.animatable == mediaEffector && !associatedTracks.Contains(track))
                {
                    associatedTracks.Add(track);
                }
            }
        }

        // remove associated control maps
        Dictionary<ControlScheme, List<ILiveControlMap>> removedControlMaps = new Dictionary<ControlScheme, List<ILiveControlMap>>() ;
        foreach (ControlScheme scheme in ControlSchemeManager.Instance.controlSchemes)
        { 
            foreach(ILiveControlMap map in scheme.GetControlMaps(true))
            {
                if(map.BoundToMediaEffector(mediaEffector))
                {
                    // Each removed map is remembered under its scheme so that undo can register it
                    // again.
                    scheme.DeregisterControlMap(map);

                    if (!removedControlMaps.ContainsKey(scheme))
                    {
                        removedControlMaps.Add(scheme, new List<ILiveControlMap>());
                    }
                    removedControlMaps[scheme].Add(map);
                }
            }
        }

        // remove associated references
        foreach (ReferenceMedia reference in PartDepot.Instance.GetParts<ReferenceMedia>())
        {
            // Reference parts pointing at this effector are unlinked by setting their target to
            // null.
            if ((mediaEffector != null) && (reference.targetMediaEffector == mediaEffector))
            {
                reference.SetMediaEffector(null);
            }
        }

        if (registerCommandState)
        {
            List<ICommandState> states = new List<ICommandState>();

            MediaEffectorDeletedCommandState trackDeletedCommandState = new MediaEffectorDeletedCommandState(mediaEffector);

            states.Add(trackDeletedCommandState);

            if(associatedTracks.Count > 0)
            {
                Dictionary<BotAnimationTrack, int> tracksAndInsertionIndicies = new Dictionary<BotAnimationTrack, int>();
                foreach (BotAnimationTrack track in associatedTracks)
                {
                    // Each index is recorded before RemoveTracks runs, so undo can reinsert a
                    // track at its old place. For example, a track at index 2 in its clip records
                    // 2.
                    tracksAndInsertionIndicies.Add(track, track.parentClip.animationTracks.IndexOf(track));
                }
                AnimationManager.Instance.RemoveTracks(associatedTracks);
                AnimationTracksRemovedCommandState tracksRemovedCommandState = new AnimationTracksRemovedCommandState(tracksAndInsertionIndicies);
                states.Add(tracksRemovedCommandState);
            }

            if(removedControlMaps.Count > 0)
            {
                // The removed control maps travel with the deleted-effector state rather than as a
                // separate command.
                trackDeletedCommandState.deletedMaps = removedControlMaps;
            }

            MultipleCommandWrapper multipleCommandWrapper = new MultipleCommandWrapper(states, "Delete Media and associated tracks");
            // The wrapper's domain is forced to Media.
            multipleCommandWrapper.forceDomain = CommandStateDomain.Media;
            StudioUndo.Instance.RegisterCommandState(multipleCommandWrapper);

            EventsManager.Instance.SendEvent(new UIEvent_MediaEffectorRemoved(mediaEffector));
        }

    }

    /// <summary>
    /// Returns a fresh list of eleven fixed extensions. With includePeriod each gets a leading dot,
    /// so "mp4" becomes ".mp4".
    /// </summary>
    public List<string> GetPlatformVideoExtensions(bool includePeriod)
    {
        List<string> validExtensions = new List<string>();

        validExtensions = new List<string>() { "asf", "avi", "dv", "m4v", "mov", "mp4", "mpg", "mpeg", "vp8", "webm", "wmv" };

        if (includePeriod)
        {
            List<string> withPeriod = new List<string>();
            foreach (string extension in validExtensions)
            {
                withPeriod.Add("." + extension);
            }
            return withPeriod;
        }
        else
        {
            return validExtensions;
        }
    }

    /// <summary>
    /// Starts from an empty list and adds nothing, so both branches return an empty list.
    /// </summary>
    public List<string> GetPlatformIncompatableVideoExtensions(bool includePeriod)
    {
        List<string> validExtensions = new List<string>();
        if (includePeriod)
        {
            List<string> withPeriod = new List<string>();
            foreach (string extension in validExtensions)
            {
                withPeriod.Add("." + extension);
            }
            return withPeriod;
        }
        else
        {
            return validExtensions;
        }
    }

    /// <summary>
    /// Lists the two formats GetUnityAudioBehaviours accepts, with a leading dot when includePeriod
    /// is true.
    /// </summary>
    public List<string> GetPlatformAudioExtensions(bool includePeriod)
    {
        List<string> validExtensions = new List<string>();

        validExtensions = new List<string>() { "wav", "ogg" };
        if (includePeriod)
        {
            List<string> withPeriod = new List<string>();
            foreach (string extension in validExtensions)
            {
                withPeriod.Add("." + extension);
            }
            return withPeriod;
        }
        else
        {
            return validExtensions;
        }
    }

    #endregion

    #region Microphone Access

    /// <summary>
    /// Only one microphone device can be recorded at a time. While it is checked out, requests for
    /// the same device share the existing source, with each client counted once. A request for a
    /// different device logs an error and returns null. The first checkout creates a looping 2D
    /// source routed to micMixer.
    /// </summary>
    public AudioSource GetAudioSourceForMicrophone(string microphone, IMicrophoneCheckOutClient checkOutClient, long? fixedDurration = null)
    {
        if (microphoneCheckOutClients.Count > 0)
        {
            if (microphone != trackedMicrophone)
            {
                Debug.LogError("Unable to check out a second microphone device");
                return null;
            }
            if (spawnedMicAudioSource == null)
            {
                Debug.LogError("Spawned mic audio source destroyed while still checked out");
                return null;
            }
            if (!microphoneCheckOutClients.Contains(checkOutClient))
            {
                Debug.Log("additional checkout");
                microphoneCheckOutClients.Add(checkOutClient);
            }
            return spawnedMicAudioSource;
        }

        AudioSource micAudioSource = mediaMonoBehvariourParent.AddComponent<AudioSource>();
        micAudioSource.spatialBlend = 0;
        micAudioSource.playOnAwake = true;
        micAudioSource.loop = true;
        micAudioSource.outputAudioMixerGroup = micMixer;

        // Lengths are in milliseconds and rounded to whole seconds for Microphone.Start. For
        // example, a fixedDurration of 4200 becomes 5200, then 5.2 seconds, and rounds to 5.
        long clipLent = 10000; // 10 seconds
        if(fixedDurration != null)
        {
            clipLent = fixedDurration.GetValueOrDefault() + 1000; // 1 second extra
        }

        int lengthSeconds = Mathf.RoundToInt(clipLent / 1000f);
        // The recording loops, wrapping inside the clip, and uses the output sample rate.
        micAudioSource.clip = Microphone.Start(microphone, true, lengthSeconds, AudioSettings.outputSampleRate);

        // Play is deferred one frame through DelayedCallManager rather than called right after
        // Microphone.Start.
        DelayedCallManager.Instance.NextFrameCall(() =>
        {
            micAudioSource.Play();
        });


        // Stored so that later checkouts return this source and ReturnMicrophoneCheckout can end
        // the recording.
        spawnedMicAudioSource = micAudioSource;
        trackedMicrophone = microphone;
        microphoneCheckOutClients.Add(checkOutClient);

        return micAudioSource;
    }

    /// <summary>
    /// Clients that are not checked out are ignored. When the last client returns, the recording
    /// position is read, the microphone is ended, and the source is stopped. The clip is kept as
    /// the last recording, the previous kept clip is destroyed, and the AudioSource component is
    /// destroyed.
    /// </summary>
    public void ReturnMicrophoneCheckout(IMicrophoneCheckOutClient checkOutClient)
    {
        if (microphoneCheckOutClients.Contains(checkOutClient))
        {
            microphoneCheckOutClients.Remove(checkOutClient);
            if(microphoneCheckOutClients.Count == 0)
            {
                if(spawnedMicAudioSource != null)
                {
                    // The position is read before Microphone.End is called for the tracked device.
                    lastRecordedSample = Microphone.GetPosition(trackedMicrophone);
                    Microphone.End(trackedMicrophone);
                    spawnedMicAudioSource.Stop();

                    if (lastRecordedAudioClip != null)
                    {
                        // Only one finished recording is kept, so the older clip is released
                        // before it is replaced.
                        Destroy(lastRecordedAudioClip);
                    }
                    lastRecordedAudioClip = spawnedMicAudioSource.clip;
                    Destroy(spawnedMicAudioSource);
                    spawnedMicAudioSource = null;
                    trackedMicrophone = string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Hands the most recent finished recording to MicrophoneAudioExport. Before any recording has
    /// finished, that clip is still null.
    /// </summary>
    public void ExportRecordedAudioClip(int beginRecordingFrame, long clipDuration)
    {
        MicrophoneAudioExport.BeginExport(lastRecordedAudioClip, beginRecordingFrame, clipDuration);
    }
    #endregion

    #region MasterVolume

    public float GetMasterVolume()
    {
        // A stored value is returned as is; when nothing is stored the volume defaults to 1.
        float? potentialVolume = PlayerPrefsHelper.GetSingleFloatForKey(MASTER_VOLUME_KEY);
        if (potentialVolume != null)
        {
            return potentialVolume.GetValueOrDefault();
        }
        return 1;
    }

    /// <summary>
    /// The volume is saved first, then pushed to every current effector so that its clip volume
    /// follows.
    /// </summary>
    public void SetMasterVolume(float volume)
    {
        PlayerPrefsHelper.SetSingleFloatForKey(MASTER_VOLUME_KEY, volume);

        foreach (BotMediaEffector effector in mediaEffectors)
        {
            effector.UpdateClipVolumeFromMasterVolume(volume);
        }
    }
    #endregion
}
