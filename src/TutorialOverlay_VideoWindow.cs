using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Plays one tutorial step's video from an asset bundle held for this window's lifetime. Slider
/// drags are merged into chained seeks so only the newest target is followed.
/// </summary>
public class TutorialOverlay_VideoWindow : MonoBehaviour, IAssetBundleCheckOut
{
    [SerializeField]
    VideoPlayer videoPlayer;
    [SerializeField]
    RawImage rawImage;
    [SerializeField]
    Slider slider;
    [SerializeField]
    GameObject pauseButton;
    [SerializeField]
    GameObject playButton;
    [SerializeField]
    GameObject doneButton;
    [SerializeField]
    private TextMeshProUGUI timeText;
    [SerializeField]
    private TextMeshProUGUI headerText;

    TutorialSequence sequence;
    Menu_TutorialOverlay tutorialMenu;
    AssetBundle assetBundle;

    bool paused = false;
    bool sliding = false;

    bool seekInProgress = false;
    int currentSeekFrame = 0;
    int updatedSeekFrame = 0;
    int? lastSuccessfulSeekFrame = null;
    bool readyToCompleteEventSent = false;

    public void Configure(Menu_TutorialOverlay tutorialMenu, TutorialSequence sequence)
    {
        this.tutorialMenu = tutorialMenu;
        this.sequence = sequence;
        // Only sequences that name a bundle check one out; otherwise assetBundle stays null and
        // OnDestroy releases nothing.
        if (sequence.tutorialVideoAssetBundleId != string.Empty)
        {
            assetBundle = StreamingAssetManager.Instance.CheckoutAssetBundle(sequence.tutorialVideoAssetBundleId, this);
            if (assetBundle == null)
            {
                Debug.LogWarning("Cannot load asset bundle " + sequence.tutorialVideoAssetBundleId);
                return;
            }
        }
    }

    public void OnDestroy()
    {
        if (assetBundle != null)
        {
            // Releases with the same id and owner used at checkout, so each checkout is balanced.
            StreamingAssetManager.Instance.RemoveAssetBundleCheckout(sequence.tutorialVideoAssetBundleId, this);
        }
    }

    public void Close()
    {
        Dispose();
        tutorialMenu.Close();
    }

    public void Pause()
    {
        videoPlayer.Pause();
        playButton.SetActive(true);
        pauseButton.SetActive(false);
        paused = true;
    }

    public void Play()
    {
        paused = false;
        videoPlayer.Play();
        playButton.SetActive(false);
        pauseButton.SetActive(true);
    }

    public void OnSlideBegan()
    {
        sliding = true;
        lastSuccessfulSeekFrame = null;
    }

    public void OnSlideEnded()
    {
        sliding = false;
        if (!paused)
        {
            videoPlayer.Play();
        }
    }

    public void Update()
    {
        if (videoPlayer.clip == null)
        {
            return;
        }

        if (sliding)
        {
            ScrubTo(slider.value);
        }
        else if (!seekInProgress)
        {
            // Mirrors playback onto the slider without firing its change callback, e.g. frame 150
            // of 600 gives 0.25. Skipped while dragging or seeking so the thumb does not jump
            // back.
            slider.SetValueWithoutNotify((float)videoPlayer.frame / (float)videoPlayer.frameCount);
        }

        // Done must be checked after slider state is set
        // 5 frame buffer for exagerated float number of visual frame timing
        if (videoPlayer.frame >= (long)(videoPlayer.clip.frameCount - 5))
        {
            doneButton.SetActive(true);
            playButton.SetActive(false);
            pauseButton.SetActive(false);
        }
        else if (doneButton.activeSelf)
        {
            // Leaving the end range, e.g. by scrubbing back, shows Play rather than Pause, since a
            // finished seek leaves the player paused.
            doneButton.SetActive(false);
            playButton.SetActive(true);
            pauseButton.SetActive(false);
        }

        // Whole seconds only, e.g. 75.9 s shows as 1:15.
        timeText.text = GetTimeString(Mathf.FloorToInt((float)videoPlayer.time)) + " / " + GetTimeString(Mathf.FloorToInt((float)videoPlayer.length));


        // Space toggles by the player's actual state, not by the paused flag.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (videoPlayer.isPlaying)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }
    }

    string GetTimeString(int lengthInSeconds)
    {
        // e.g. 125 gives "2:05"; minutes are never wrapped into hours.
        int minutes = lengthInSeconds / 60;
        int seconds = lengthInSeconds % 60;
        string timeString = seconds.ToString();
        if (seconds < 10)
        {
            timeString = "0" + timeString;
        }
        return minutes.ToString() + ":" + timeString;
    }

    public void Done()
    {
        Dispose();
        tutorialMenu.NextStep();
    }

    void Dispose()
    {
        // Detaches the render texture before releasing it so the player no longer targets it;
        // SetStep makes a new one for each step.
        RenderTexture texture = videoPlayer.targetTexture;
        videoPlayer.targetTexture = null;
        if (texture != null)
        {
            texture.Release();
        }
    }

    public void SetStep(int id)
    {
        if (sequence.steps[id].tutorialVideoAssetBundlePath == string.Empty)
        {
            Debug.LogWarning("Cannot load asset bundle video " + sequence.steps[id].tutorialVideoAssetBundlePath);
            return;
        }
        pauseButton.SetActive(true);
        playButton.SetActive(false);
        doneButton.SetActive(false);

        headerText.text = sequence.steps[id].Header;
        lastSuccessfulSeekFrame = null;

        VideoClip clip = null;
        try
        {
            clip = assetBundle.LoadAsset<VideoClip>(sequence.steps[id].tutorialVideoAssetBundlePath);
            videoPlayer.clip = clip;

            videoPlayer.url = string.Empty;
            // The render texture matches the clip's pixel size, with a 32-bit depth buffer.
            videoPlayer.targetTexture = new RenderTexture((int)clip.width, (int)clip.height, 32);
            rawImage.texture = videoPlayer.targetTexture;

            // Each step starts at the first frame, unpaused.
            videoPlayer.frame = 0;
            videoPlayer.Play();
            paused = false;
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Cannot load asset bundle asset from path " + sequence.steps[id].tutorialVideoAssetBundlePath + " " + e);
        }
    }

    // Explanation swiped from https://stackoverflow.com/questions/52496794/unity-videoplayer-not-playing-after-setting-time-or-frame
    // Use the finer-grained SeekCompleted event that was added in 2019.3.
    // Use the custom SeekTo method below to scrub to a particular time or frame.
    // Before commencing a new seek operation is initiated, you have to unsubscribe the SeekCompleted event from the previous seek operation.
    // Otherwise it will cause a nested callback and seeking to incorrect frames.
    // You can force enqueue a seek operation, but with priority when there's already a seek operation in progress.
    // What you do is to just store the frame you want to seek to, and will complete the current seek operation since SeekCompleted event still subscribe to the VideoPlayer. Once the current seek operation completed and SeekCompleted event triggered, the VideoPlayer will check for the stored frame, and if it is different from the current frame, it will initiate another seek. You can have infinite forced seek and it would just keep updating with the most recent frame stored (possibly all in a single frame if it's fast enough).

    // Scrub to a particular time with bounds-checking
    public void ScrubTo(float normalizedTime)
    {
        // e.g. 0.5 of 600 frames gives frame 300.
        int toFrame = Mathf.RoundToInt(normalizedTime * videoPlayer.frameCount);
        if (toFrame >= (int)videoPlayer.frameCount)
        {
            // A target at or past the end is pulled back two frames, e.g. 600 frames gives 598.
            toFrame = (int)videoPlayer.frameCount - 2; //#magictrix for last busted frame
        }

        if (toFrame < (int)videoPlayer.frameCount - 2)
        {
            // Scrubbing back before the last two frames rearms readyToCompleteEventSent.
            readyToCompleteEventSent = false;
        }

        if (videoPlayer.frame == toFrame)
        {
            return;
        }

        // Skips re-seeking to the frame the last completed seek landed on.
        if (lastSuccessfulSeekFrame != null && (int)lastSuccessfulSeekFrame == toFrame)
        {
            return;
        }

        // While a seek runs, only the newest target is stored; SeekCompleted picks it up, so many
        // drag updates collapse into one chain.
        if (seekInProgress)
        {
            if (updatedSeekFrame != toFrame)
            {
                updatedSeekFrame = toFrame;
            }

            return;
        }

        seekInProgress = true;
        currentSeekFrame = toFrame;
        updatedSeekFrame = toFrame;
        videoPlayer.frame = (long)toFrame;
        // Subscribed once per seek chain and removed when the chain ends, so callbacks never nest.
        videoPlayer.seekCompleted += SeekCompleted;
    }

    // Seek Completion for video scrubbing in Unity
    void SeekCompleted(VideoPlayer vp)
    {
        // if another seek has been requested
        if (currentSeekFrame != updatedSeekFrame)
        {
            // set a new seek from the current lest seek result
            currentSeekFrame = updatedSeekFrame;
            // Chains straight to the newest target without clearing seekInProgress, so Update
            // keeps leaving the slider alone.
            videoPlayer.frame = (long)currentSeekFrame;

            // ensures the Update continues to run
            return;
        }

        // resets all internal seek state
        seekInProgress = false;
        // Remembered so ScrubTo ignores a repeat request for this frame.
        lastSuccessfulSeekFrame = currentSeekFrame;
        currentSeekFrame = 0;
        updatedSeekFrame = 0;

        // removes ourselves from the scrub completed event
        videoPlayer.seekCompleted -= SeekCompleted;

        // Because Play() is called at the end of SeekCompleted, seeking
        // frames while paused will still try to cause it to play. So we
        // follow it up with another Pause()
        videoPlayer.Play();
        videoPlayer.Pause();
    }
}
