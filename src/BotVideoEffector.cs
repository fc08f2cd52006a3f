/*
 * Media effector backed by a VideoPlaybackMonobehaviour. It forwards play, pause, seek, time,
 * volume and size queries to that player and pairs itself with a BotVideoAnimatableDriver.
 * UpdateVideoPlayer is where the player is swapped or refreshed, and it rebuilds the render
 * texture, export audio override, length, size notifications, error state and volume together. The
 * player is not serialized, so a restored instance has none until UpdateVideoPlayer runs.
 * GetExistingTexture, GetPlaybackTimeFromStart, GetVideoSize and the volume update handle a null
 * player; the other members dereference it directly.
 */
using CalveVan;
using Newtonsoft.Json;
using System;
using UnityEngine;

public class BotVideoEffector : BotMediaEffector
{
    [JsonIgnore] public VideoPlaybackMonobehaviour videoPlayback;
    /// <summary>
    /// Serialized path handed to the player as its export audio override, both on player update and
    /// in SetExportAudioPath.
    /// </summary>
    [JsonProperty] public MediaPath videoAudioExportMediaPath;

    /// <summary>
    /// Size that GetVideoSize reports when no player is attached.
    /// </summary>
    private const int defaultWidth = 1080;
    private const int defaultHeight = 720;

    [JsonIgnore] public override IMediaProvider MediaProvider => MediaManager.Instance;
    /// <summary>
    /// Callbacks added by GetVideoSize and invoked with the new size on each UpdateVideoPlayer;
    /// Destroy drops them all.
    /// </summary>
    private Action<Vector2Int> onVideoSizeUpdated;

    /// <summary>
    /// The driver is created before the player is attached, with no error.
    /// </summary>
    public BotVideoEffector(VideoPlaybackMonobehaviour videoPlayback, MediaPath path) : base(path)
    {
        this.botMediaAnimatableDriver = new BotVideoAnimatableDriver(this);

        UpdateVideoPlayer(videoPlayback, mediaPath, false, "");
    }

    public BotVideoEffector() { }

    /// <summary>
    /// The driver is not serialized, so a restored instance builds one before the base restore
    /// runs.
    /// </summary>
    public override void InitAsRestored()
    {
        if (botMediaAnimatableDriver == null)
        {
            this.botMediaAnimatableDriver = new BotVideoAnimatableDriver(this);
        }
        base.InitAsRestored();
    }

    /// <summary>
    /// Returns true only when an existing player is replaced or refreshed with one whose length
    /// differs, as compared by Mathf.Approximately; the first attach returns false. A different old
    /// player is Reset before being dropped. The error fields are overwritten, so passing false
    /// clears an earlier error.
    /// </summary>
    public bool UpdateVideoPlayer(VideoPlaybackMonobehaviour videoPlayback, MediaPath mediaPath, bool hasError, string errorString)
    {
        this.mediaPath = mediaPath;

        bool changed = false;
        if (this.videoPlayback != null)
        {
            changed = !Mathf.Approximately(videoPlayback.GetLength(), this.videoPlayback.GetLength());
            if (videoPlayback != this.videoPlayback)
            {
                this.videoPlayback.Reset();
            }
        }

        this.videoPlayback = videoPlayback;

        videoPlayback.UpdateRenderTexture();
        videoPlayback.SetExportAudioOverride(this.videoAudioExportMediaPath, this);

        this.lengthInMS = this.videoPlayback.GetLength();

        if (onVideoSizeUpdated != null) { onVideoSizeUpdated(videoPlayback.GetVideoSize()); }

        this.hasError = hasError;
        this.errorString = errorString;

        UpdateClipVolumeFromMasterVolume(MediaManager.Instance.GetMasterVolume());

        return changed;
    }

    public void GenerateRenderTexture()
    {
        videoPlayback.UpdateRenderTexture();
    }

    public void SetExportAudioPath(MediaPath mediaPath)
    {
        videoAudioExportMediaPath = mediaPath;
        videoPlayback.SetExportAudioOverride(videoAudioExportMediaPath, this);
    }

    public RenderTexture GetExistingTexture()
    {
        if (videoPlayback == null)
        {
            return null;
        }
        return videoPlayback.GetRenderTexture();
    }

    public void ClearRenderTexture()
    {
        videoPlayback.ClearRenderTexture();
    }

    public override long GetPlaybackTimeFromStart()
    {
        if (videoPlayback == null) { return 0; }
        return videoPlayback.GetCurrentVideoTime();
    }

    /// <summary>
    /// Marks the effector as errored, which makes the video driver ignore targets, stops and
    /// play-status updates until UpdateVideoPlayer clears the flag.
    /// </summary>
    public void RecieveErrorOnVideo(string error)
    {
        hasError = true;
        errorString = error;
    }

    public override void Pause()
    {
        videoPlayback.Pause();
    }

    public override void Play()
    {
        videoPlayback.Play();
    }

    public override bool IsPlaying()
    {
        return videoPlayback.IsPlaying();
    }

    public override void SetPlaybackOffsetFromStart(long time)
    {
        videoPlayback.SetTime(time);
    }

    /// <summary>
    /// Each non-null callback is added to the multicast delegate, so passing the same one twice
    /// makes it fire twice. Without a player this returns 1080 by 720.
    /// </summary>
    public Vector2Int GetVideoSize(Action<Vector2Int> onVideoSizeUpdated)
    {
        if (onVideoSizeUpdated != null)
        {
            this.onVideoSizeUpdated += onVideoSizeUpdated;
        }

        if (videoPlayback == null)
        {
            return new Vector2Int(defaultWidth, defaultHeight);
        }
        return videoPlayback.GetVideoSize();
    }

    public override void Destroy()
    {
        videoPlayback.Destroy();
        onVideoSizeUpdated = null;
    }

    /// <summary>
    /// Skips when the path compares equal. Otherwise the length is reread from the current player,
    /// not from the new path.
    /// </summary>
    public void UpdateMediaPath(MediaPath newPath)
    {
        if (this.mediaPath == newPath) { return; }

        this.mediaPath = newPath;
        this.lengthInMS = videoPlayback.GetLength();
    }

    public override AudioSource GetAudioSource()
    {
        return videoPlayback.audioSource;
    }

    /// <summary>
    /// The audio source volume is set straight to the master volume; a missing player or audio
    /// source is ignored.
    /// </summary>
    public override void UpdateClipVolumeFromMasterVolume(float volume)
    {
        if (videoPlayback != null && videoPlayback.audioSource != null)
        {
            videoPlayback.audioSource.volume = volume;
        }
    }
}
