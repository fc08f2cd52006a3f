/*
 * Wraps a Unity VideoPlayer and AudioSource that it adds to its own GameObject. It loads a video
 * from an asset bundle or a local file and exposes play, pause, seek, length and render-texture
 * control to the media system. Configure must run first because it creates the player and source
 * that every other method uses. Seeks are coalesced: while one is in flight, newer requests only
 * update a pending frame, and SeekCompleted chains to the latest one before announcing the end.
 * Destroy stops playback, releases the texture, returns any checked-out bundle and removes the
 * component.
 */
using System.IO;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.Video;

public class VideoPlaybackMonobehaviour : MonoBehaviour, IAssetBundleCheckOut
{
    public VideoPlayer videoPlayer;
    public AudioSource audioSource;

    /// <summary>
    /// Seek state shared by SetTime and SeekCompleted: currentSeekFrame is the frame now being
    /// sought, and updatedSeekFrame is the most recent request.
    /// </summary>
    private bool seekInProgress = false;
    private int currentSeekFrame = 0;
    private int updatedSeekFrame = 0;

    /// <summary>
    /// Set only after a successful checkout in Configure, so Destroy returns a bundle under
    /// cachedAssetBundlePath only when one was actually taken.
    /// </summary>
    private bool checkedOutAssetBundle;
    private string cachedAssetBundlePath = string.Empty;
    private AssetBundle assetBundle;

    public MediaProviderValidMediaResult Configure(MediaPath mediaPath)
    {
        videoPlayer = gameObject.AddComponent<VideoPlayer>();
        videoPlayer.playOnAwake = false;
        videoPlayer.renderMode = VideoRenderMode.RenderTexture;

        audioSource = gameObject.AddComponent<AudioSource>();
        videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
        // Routes audio track 0 to the added AudioSource, which SetMuted and the export override
        // then control.
        videoPlayer.SetTargetAudioSource(0, audioSource);

        if (mediaPath.IsStreamingAsset)
        {
            // The checkout registers this component with the StreamingAssetManager; Destroy makes
            // the matching removal.
            assetBundle = StreamingAssetManager.Instance.CheckoutAssetBundle(mediaPath.assetBundlePath, this);
            if (assetBundle == null)
            {
                Debug.LogWarning("Cannot load asset bundle " + mediaPath.assetBundlePath);
                return new MediaProviderValidMediaResult(false, "Cannot load asset bundle");
            }
            checkedOutAssetBundle = true;
            cachedAssetBundlePath = mediaPath.assetBundlePath;


            VideoClip videoClip = null;
            try
            {
                videoClip = assetBundle.LoadAsset<VideoClip>(mediaPath.GetPath(true));
                videoPlayer.clip = videoClip;

                // Let's Play() & Pause() right away the clip so that we have a video preview!
                videoPlayer.url = string.Empty;
                videoPlayer.Play();
                videoPlayer.Pause();
                videoPlayer.frame = 0; // If the videoPlayer is prepared, the first frame is shown.
                return new MediaProviderValidMediaResult(true, "");
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Cannot load asset bundle asset from path " + mediaPath.GetPath(true) + " " + e);
                return new MediaProviderValidMediaResult(false, "Cannot load asset bundle asset from path " + mediaPath.GetPath(true));
            }
        }


        // Local file is the other main path for loading the video
        if (!mediaPath.Exists())
        {
            return new MediaProviderValidMediaResult(false, "No Video at File Path");
        }

        // A file that exists but whose extension is not in the platform's list is rejected before
        // its URL is assigned.
        if(!MediaManager.Instance.GetPlatformVideoExtensions(true).Contains(mediaPath.GetExtension()))
        {
            return new MediaProviderValidMediaResult(false, "Not a valid video format for this platform");
        }

        try
        {
            videoPlayer.clip = null;
            videoPlayer.url = mediaPath.GetPath(true);

            // we trigger a play/pause to have a video preview
            videoPlayer.Play();
            videoPlayer.Pause();
            videoPlayer.frame = 0; // If the videoPlayer is prepared, the first frame is shown.
            return new MediaProviderValidMediaResult(true, "");
        }
        catch (System.Exception e)
        {
            return new MediaProviderValidMediaResult(false, e.ToString());
        }
    }

    /// <summary>
    /// Only local files are refreshed: the URL is reloaded, frame 0 is shown, the seek flag is
    /// dropped and preparation starts. A missing file leaves the player unchanged.
    /// </summary>
    public void UpdateMediaPath(MediaPath mediaPath)
    {
        if (mediaPath.IsStreamingAsset)
        {
            Debug.LogError("TODO! Refresh streaming media path");
            return;
        }
        else
        {
            if (mediaPath.Exists())
            {
                videoPlayer.url = mediaPath.GetPath(true);
                videoPlayer.Play();
                videoPlayer.Pause();
                videoPlayer.frame = 0;
                seekInProgress = false;
                videoPlayer.Prepare();
            }
        }
    }

    public void Prepare()
    {
        videoPlayer.Prepare();
    }

    public bool Prepared()
    {
        return videoPlayer.isPrepared;
    }

    public long GetLength()
    {
        // length is in seconds, so scaling by 1000 and rounding gives milliseconds; 12.3456 s
        // becomes 12346.
        return (long)System.Math.Round(videoPlayer.length * 1000);
    }

    /// <summary>
    /// Reset leaves the render texture and the asset bundle checkout alone; Destroy handles both.
    /// </summary>
    public void Reset()
    {
        videoPlayer.Stop();
        seekInProgress = false;
        Object.Destroy(videoPlayer);
        Object.Destroy(audioSource);
    }

    public long GetCurrentVideoTime()
    {
        return (long)System.Math.Round(videoPlayer.time * 1000);
    }

    public void Pause()
    {
        // Clearing the flag means the next SetTime starts a fresh seek instead of only updating a
        // pending frame.
        videoPlayer.Pause();
        seekInProgress = false;
    }

    public void Play()
    {
        videoPlayer.Play();
        seekInProgress = false;
    }

    public bool IsPlaying()
    {
        return videoPlayer.isPlaying;
    }

    public void SetTime(long time)
    {
        // Converts ms to a frame by its share of the length: 5000 ms in a 10 s, 300-frame video
        // gives round(0.5 × 300) = 150. A request for the frame already shown returns with no
        // events.
        int targetFrame = Mathf.RoundToInt((time / 1000f / (float)videoPlayer.length) * videoPlayer.frameCount);
        if (videoPlayer.frame == targetFrame) return;

        // The begin event fires for every new target, including ones merged into a running seek;
        // the end event fires once, when the chain settles.
        EventsManager.Instance.SendEvent(new UIEvent_VideoPlayerSeekBegan(this));

        // While a seek is running, only the pending frame changes; SeekCompleted picks it up, so
        // rapid scrubbing runs one seek at a time.
        if (seekInProgress)
        {
            if (updatedSeekFrame != targetFrame)
            {
                updatedSeekFrame = targetFrame;
            }
            return;
        }
        seekInProgress = true;
        currentSeekFrame = targetFrame;
        updatedSeekFrame = targetFrame;
        videoPlayer.frame = targetFrame;
        // The handler is attached for each fresh seek and detached in SeekCompleted once the final
        // frame is reached.
        videoPlayer.seekCompleted += SeekCompleted;
    }

    public Vector2Int GetVideoSize()
    {
        return new Vector2Int((int)videoPlayer.width, (int)videoPlayer.height);
    }

    public void UpdateRenderTexture()
    {
        if (videoPlayer.targetTexture != null)
        {
            ClearRenderTexture();
        }

        Vector2Int size = GetVideoSize();
        // The third constructor argument is the depth-buffer bit count; the size matches the
        // video's pixel size.
        videoPlayer.targetTexture = new RenderTexture(size.x, size.y, 32);

        // Clearing the flag makes the first SetTime below a real seek. The last SetTime, if its
        // frame differs, then becomes the pending frame that SeekCompleted chains to.
        seekInProgress = false;
        double videoTime = videoPlayer.time;
        if (Mathf.Approximately((float)videoTime, 0))
        {
            SetTime(100);
            // Modifying the render texture was not forcing the the target texture to update for app at 0
            // so we set it AWAY and then back for non zero, and set it away and back for the set path
        }
        else
        {
            SetTime(0);
        }
        SetTime((long)System.Math.Round(videoTime * 1000));
    }

    public void ClearRenderTexture()
    {
        if (videoPlayer.targetTexture != null)
        {
            // Release frees the texture's GPU resources before the player's reference is dropped.
            videoPlayer.targetTexture.Release();
            videoPlayer.targetTexture = null;
        }
    }

    private void SeekCompleted(VideoPlayer vp)
    {
        // If a newer frame was requested during this seek, the player seeks to it and the handler
        // stays attached. Requests for 150 and then 180 produce a second seek to 180 before the
        // end event.
        if (currentSeekFrame != updatedSeekFrame)
        {
            currentSeekFrame = updatedSeekFrame;
            videoPlayer.frame = currentSeekFrame;
            return;
        }

        EventsManager.Instance.SendEvent(new UIEvent_VideoPlayerSeekEnded(this));

        seekInProgress = false;
        // Resets to the idle state so the next SetTime starts a new chain.
        currentSeekFrame = 0;
        updatedSeekFrame = 0;
        videoPlayer.seekCompleted -= SeekCompleted;
    }

    public void Destroy()
    {
        videoPlayer.Stop();
        ClearRenderTexture();
        Object.Destroy(videoPlayer);
        Object.Destroy(audioSource);
        if (checkedOutAssetBundle)
        {
            StreamingAssetManager.Instance.RemoveAssetBundleCheckout(cachedAssetBundlePath, this);
        }
        // The component removes itself too, so nothing may call into it after Destroy.
        Object.Destroy(this);
    }

    public RenderTexture GetRenderTexture()
    {
        return videoPlayer.targetTexture;
    }

    public void SetMuted(bool muted)
    {
        // Unmuting restores the MediaManager master volume, not any earlier per-source value.
        audioSource.volume = muted ? 0 : MediaManager.Instance.GetMasterVolume();
    }

    public void SetExportAudioOverride(MediaPath mediaPath, BotVideoEffector videoEffector)
    {
        // A null path clears the export audio clip.
        if (mediaPath == null)
        {
            audioSource.clip = null;
            return;
        }

        if (mediaPath.IsStreamingAsset)
        {
            AudioClip clip = null;
            try
            {
                // Uses the bundle checked out in Configure, so this branch needs Configure to have
                // loaded from a streaming asset.
                clip = assetBundle.LoadAsset<AudioClip>(mediaPath.GetPath(true));
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Cannot load asset bundle asset from path " + mediaPath.GetPath(true) + " " + e);
                return;
            }

            if (clip != null)
            {
                audioSource.clip = clip;
                videoEffector.lastOnFileHash = AudioHashUtility.GetAudioHash(clip);
            }
            else
            {
                Debug.LogWarning("Missing asset bundle asset from path " + mediaPath.GetPath(true));
            }

        }
        else
        {
            // Stores the loaded clip's hash on the effector, or an empty hash when no clip came
            // back.
            System.Action<AudioClip> onClipLoaded = (clip) =>
            {
                if (clip != null)
                {
                    videoEffector.lastOnFileHash = AudioHashUtility.GetAudioHash(clip);
                }
                else
                {
                    videoEffector.lastOnFileHash = string.Empty;
                }
            };

            MediaManager.Instance.GetAudioClipForVideoExport(mediaPath, audioSource, onClipLoaded);
        }
    }
}
