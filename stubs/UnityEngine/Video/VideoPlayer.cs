// Stand-in for the Unity engine: plays a video clip or file on a clock that follows Time.unscaledTime, frame by frame.
// Size, frame count and length come from the clip or the file's MP4/QuickTime header; no frame is drawn.
// As in the engine, preparing and seeking finish later: their events are raised on the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler seekCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        private enum PrepareState
        {
            None,
            Pending,
            Prepared,
            Failed
        }

        private static readonly List<Action> pendingEvents = new List<Action>();
        private static bool hooked;

        private VideoClip clipValue;
        private string urlValue = string.Empty;
        [System.NonSerialized]
        private VideoFileInfo fileInfo;
        [System.NonSerialized]
        private bool fileInfoRead;
        [System.NonSerialized]
        private PrepareState state;
        [System.NonSerialized]
        private bool playing;
        [System.NonSerialized]
        private double markPosition;
        [System.NonSerialized]
        private float markTime;
        private AudioSource targetAudioSource;

        public bool playOnAwake = true;
        public bool isLooping;
        public float playbackSpeed = 1f;
        public VideoRenderMode renderMode = VideoRenderMode.RenderTexture;
        public VideoAudioOutputMode audioOutputMode = VideoAudioOutputMode.Direct;
        public RenderTexture targetTexture;

        public VideoClip clip
        {
            get { return clipValue; }
            set
            {
                clipValue = value;
                ResetSource();
            }
        }

        public string url
        {
            get { return urlValue; }
            set
            {
                urlValue = value ?? string.Empty;
                fileInfoRead = false;
                ResetSource();
            }
        }

        public bool isPrepared
        {
            get { return state == PrepareState.Prepared; }
        }

        public bool isPlaying
        {
            get
            {
                Sync();
                return playing;
            }
        }

        public double length
        {
            get { return clipValue != null ? clipValue.length : (File != null ? File.length : 0); }
        }

        public ulong frameCount
        {
            get { return clipValue != null ? clipValue.frameCount : (File != null ? File.frameCount : 0); }
        }

        public float frameRate
        {
            get { return (float)(clipValue != null ? clipValue.frameRate : (File != null ? File.frameRate : 0)); }
        }

        public uint width
        {
            get { return clipValue != null ? clipValue.width : (File != null ? File.width : 0); }
        }

        public uint height
        {
            get { return clipValue != null ? clipValue.height : (File != null ? File.height : 0); }
        }

        /// <summary>Play position in seconds; setting it seeks (seekCompleted follows on the next frame).</summary>
        public double time
        {
            get
            {
                Sync();
                return markPosition;
            }
            set
            {
                Sync();
                markPosition = Math.Max(0, Math.Min(value, length));
                Raise(() => seekCompleted?.Invoke(this));
            }
        }

        /// <summary>The frame at the play position; setting it seeks (seekCompleted follows on the next frame).</summary>
        public long frame
        {
            get { return frameRate > 0 ? (long)Math.Floor(time * frameRate + 1e-6) : 0; }
            set { time = frameRate > 0 ? value / (double)frameRate : 0; }
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            targetAudioSource = source;
        }

        /// <summary>Opens the clip or file; prepareCompleted (or errorReceived) follows on the next frame.</summary>
        public void Prepare()
        {
            if (state != PrepareState.None)
            {
                return;
            }
            state = PrepareState.Pending;
            Raise(() =>
            {
                if (state != PrepareState.Pending)
                {
                    return;
                }
                if (clipValue != null || File != null)
                {
                    state = PrepareState.Prepared;
                    markTime = Time.unscaledTime;
                    prepareCompleted?.Invoke(this);
                }
                else
                {
                    state = PrepareState.Failed;
                    playing = false;
                    errorReceived?.Invoke(this, "VideoPlayer cannot play url : " + urlValue);
                }
            });
        }

        public void Play()
        {
            Sync();
            Prepare();
            playing = true;
            EngineLoop.OnFrameUpdate -= PlayOn;
            EngineLoop.OnFrameUpdate += PlayOn;
        }

        public void Pause()
        {
            Sync();
            Prepare();
            playing = false;
        }

        /// <summary>Stops, goes back to the start and releases the prepared media.</summary>
        public void Stop()
        {
            playing = false;
            EngineLoop.OnFrameUpdate -= PlayOn;
            markPosition = 0;
            state = PrepareState.None;
        }

        /// <summary>Starts the video when the player becomes active, if playOnAwake is set.</summary>
        internal override void EngineActivate()
        {
            base.EngineActivate();
            if (playOnAwake && enabled && (clipValue != null || !string.IsNullOrEmpty(urlValue)))
            {
                Play();
            }
        }

        internal override void EngineDeactivate(bool destroying)
        {
            base.EngineDeactivate(destroying);
            Stop();
        }

        private VideoFileInfo File
        {
            get
            {
                if (!fileInfoRead)
                {
                    fileInfoRead = true;
                    fileInfo = string.IsNullOrEmpty(urlValue) ? null : VideoFileInfo.Read(LocalPath(urlValue));
                }
                return fileInfo;
            }
        }

        private static string LocalPath(string location)
        {
            return location.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(location.Substring(7)) : location;
        }

        private void ResetSource()
        {
            playing = false;
            markPosition = 0;
            state = PrepareState.None;
        }

        // Each frame while playing, as the engine's decoder runs on its own: the end is reached in time.
        private void PlayOn()
        {
            Sync();
            if (!playing)
            {
                EngineLoop.OnFrameUpdate -= PlayOn;
            }
        }

        /// <summary>Brings the position up to now while playing a prepared video, looping or stopping at the end.</summary>
        private void Sync()
        {
            float now = Time.unscaledTime;
            if (!playing || state != PrepareState.Prepared)
            {
                markTime = now;
                return;
            }
            markPosition += (now - markTime) * playbackSpeed;
            markTime = now;
            double end = length;
            if (markPosition >= end)
            {
                if (isLooping && end > 0)
                {
                    markPosition %= end;
                }
                else
                {
                    markPosition = end;
                    playing = false;
                }
                Raise(() => loopPointReached?.Invoke(this));
            }
        }

        /// <summary>Queues an event for the next frame, dropped if the player is destroyed by then.</summary>
        private void Raise(Action raise)
        {
            lock (pendingEvents)
            {
                if (!hooked)
                {
                    hooked = true;
                    EngineLoop.OnFrameUpdate += RaisePending;
                }
                pendingEvents.Add(() =>
                {
                    if (this != null)
                    {
                        raise();
                    }
                });
            }
        }

        private static void RaisePending()
        {
            Action[] due;
            lock (pendingEvents)
            {
                due = pendingEvents.ToArray();
                pendingEvents.Clear();
            }
            foreach (Action raise in due)
            {
                raise();
            }
        }
    }
}
