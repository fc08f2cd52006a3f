/*
 * Plays a media effector's audio from the playback slider's position and tracks progress on that
 * slider. Play, or the Space key in Update, switches between PlayAudio and StopAudio. PlayAudio
 * sends the effector's driver a target that starts at the slider's fraction of the clip length.
 * StopAudio sends a target with no keyframe. These two methods keep the playing flag and the
 * play/stop icons in step. OnDestroy also stops playback.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlMapConfiguration_AudioPreviewGizmo : MonoBehaviour
{
    [SerializeField] WaveformImageView waveformImageView = null;
    [SerializeField] Slider playbackSlider = null;
    [SerializeField] GameObject playIcon = null, stopIcon = null;

    bool playing = false;
    BotMediaEffector mediaEffector = null;

    public void Configure(BotMediaEffector mediaEffector)
    {
        this.mediaEffector = mediaEffector;
        // Passes the effector to the waveform view and shows the play icon.
        waveformImageView.SetData(mediaEffector, null);
        playIcon.SetActive(true);
        stopIcon.SetActive(false);
    }

    public void OnDestroy()
    {
        StopAudio();
    }

    public void Play()
    {
        if (!playing)
        {
            PlayAudio();
        }
        else
        {
            StopAudio();
        }
    }
    public void SetSlider(float val)
    {
        // Moving the slider while playing restarts playback from the new position. When not
        // playing, it only stops.
        if (playing)
        {
            StopAudio();
            PlayAudio();
        }
        else
        {
            StopAudio();
        }
    }

    void PlayAudio()
    {
        MediaKeyframe mediaKeyframe = new MediaKeyframe(null, 0, mediaEffector.lengthInMS);
        // The start offset is the slider fraction of the clip length. For example, a slider at
        // 0.25 on an 8000 ms clip starts at 2000 ms.
        MediaDriverTarget mediaDriverTarget = new MediaDriverTarget(mediaEffector.GetAnimatableDriver(), mediaKeyframe, (long)System.Math.Round((mediaEffector.lengthInMS * playbackSlider.value)));

        mediaEffector.GetAnimatableDriver().ExpressTarget(mediaDriverTarget);

        playing = true;
        playIcon.SetActive(false);
        stopIcon.SetActive(true);
    }

    void StopAudio()
    {
        // The null checks let StopAudio run from OnDestroy even if Configure never ran or the
        // icons are already gone.
        if (mediaEffector != null && mediaEffector.GetAnimatableDriver() != null)
        {
            MediaDriverTarget mediaDriverTarget = new MediaDriverTarget(mediaEffector.GetAnimatableDriver(), null, 0);
            mediaEffector.GetAnimatableDriver().ExpressTarget(mediaDriverTarget);
            if (playIcon != null && stopIcon != null)
            {
                playIcon.SetActive(true);
                stopIcon.SetActive(false);
            }
        }
        playing = false;
    }

    void Update()
    {
        // Space toggles playback while this gizmo is active.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (playing)
            {
                StopAudio();
            }
            else
            {
                PlayAudio();
            }
            
        }

        if (playing)
        {
            // Progress is the current target's elapsed time over the clip length. For example,
            // 4000 of 8000 ms moves the slider to 0.5.
            float normalizedVal = ((mediaEffector.GetAnimatableDriver().GetCurrentTarget() as MediaDriverTarget).timeFromStart / mediaEffector.lengthInMS);
            playbackSlider.SetValueWithoutNotify(normalizedVal);
            // At the end of the clip, playback stops and the slider rewinds to 0.
            if (normalizedVal >= 1)
            {
                StopAudio();
                playbackSlider.SetValueWithoutNotify(0);
                playIcon.SetActive(true);
                stopIcon.SetActive(false);
            }
        }
    }

}
