using System.Collections.Generic;
using CalveVan;
using JalveVio.Bottango;

/// <summary>
/// Drives a media effector from the timeline: a target inside a keyframe plays the media from its
/// offset, a target outside any keyframe pauses it. Used as is for audio; video refines it.
/// </summary>
public class BotMediaAnimatableDriver : IAnimatableDriver
{
    protected BotMediaEffector botMediaEffector;

    /// <summary>
    /// The keyframe whose media is playing now, or null when nothing should play.
    /// </summary>
    protected MediaKeyframe playingKeyframe;
    protected IAnimatableDriverTarget lastExpressedTarget;

    public BotMediaAnimatableDriver(BotMediaEffector mediaEffector)
    {
        botMediaEffector = mediaEffector;
    }

    public IAnimatable GetAnimatable()
    {
        return botMediaEffector;
    }

    public IAnimatableDriverTarget GetCurrentTarget()
    {
        return lastExpressedTarget ?? GetHomeTarget();
    }

    /// <summary>
    /// Starts the media from the target's offset when the target moves into another keyframe;
    /// targets inside the keyframe already playing leave playback running.
    /// </summary>
    public virtual void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        if (botMediaEffector.hasError) { return; }

        MediaDriverTarget mediaDriverTarget = driverTarget as MediaDriverTarget;
        if (mediaDriverTarget == null) { return; }

        lastExpressedTarget = driverTarget;
        if (mediaDriverTarget.parentKeyframe != playingKeyframe)
        {
            playingKeyframe = mediaDriverTarget.parentKeyframe;
            if (playingKeyframe != null)
            {
                botMediaEffector.SetPlaybackOffsetFromStart(mediaDriverTarget.timeFromStart);
            }
            UpdatePlayStatus();
        }
    }

    public virtual void HandleMute(bool muted)
    {
        UnityEngine.AudioSource audioSource = botMediaEffector.GetAudioSource();
        if (audioSource != null)
        {
            audioSource.mute = muted;
        }
    }

    public virtual void HandleStop()
    {
        if (botMediaEffector.hasError) { return; }

        playingKeyframe = null;
        UpdatePlayStatus();
    }

    /// <summary>
    /// Brings playback in line with the playing keyframe: paused without one, playing with one.
    /// </summary>
    public virtual void UpdatePlayStatus()
    {
        if (botMediaEffector.hasError) { return; }

        if (playingKeyframe == null && botMediaEffector.IsPlaying())
        {
            botMediaEffector.Pause();
        }
        else if (playingKeyframe != null && !botMediaEffector.IsPlaying())
        {
            botMediaEffector.Play();
        }
    }

    public IAnimatableDriverTarget GetHomeTarget()
    {
        return new MediaDriverTarget(this, null, 0);
    }

    public IAnimatableDriverTarget GetMinimumTarget()
    {
        return GetHomeTarget();
    }

    public IAnimatableDriverTarget GetMaximumTarget()
    {
        return GetHomeTarget();
    }

    public long? GetMaximumSpeedOfMoveInMS(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        return null;
    }

    public long? GetJogSpeedOfMoveInMS(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        return null;
    }

    public List<IAnimatable> GetAllSiblingAnimatables()
    {
        return new List<IAnimatable>();
    }

    public List<IAnimatable> GetAllSubAnimatables(bool includeSiblings, bool recursive)
    {
        return new List<IAnimatable>();
    }

    /// <summary>
    /// The effector plays on hardware only when asked to.
    /// </summary>
    public List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors)
    {
        List<IHardwareEffector> effectors = new List<IHardwareEffector>();
        if (botMediaEffector.playOnHardware)
        {
            effectors.Add(botMediaEffector);
        }
        return effectors;
    }

    public void HandleHarwareTargetReported(IHardwareEffector effector, IAnimatableDriverTarget hardwareTarget)
    {
        // Media playback is not reported back by hardware.
    }

    /// <summary>
    /// A copy of a media curve that carries this effector's hardware; other curve types give none.
    /// </summary>
    public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true)
    {
        List<IMovementCurve> curves = new List<IMovementCurve>();
        MediaMovementCurve mediaCurve = movementCurve as MediaMovementCurve;
        if (mediaCurve != null)
        {
            curves.Add(new MediaMovementCurve(mediaCurve.mediaAnimationTrack, mediaCurve.startTimeInMS, mediaCurve.durationInMS, GetHardwareEffectors(false)));
        }
        return curves;
    }

    public List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings)
    {
        return new List<IAnimatableDriverTarget>();
    }

    /// <summary>
    /// On hardware a media clip is a single event at its start: the pin fires, or the controller
    /// starts its stored copy of the audio.
    /// </summary>
    public ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve)
    {
        if (movementCurve is MediaMovementCurve)
        {
            return new ImpulseCurve(movementCurve.GetStartTimeInMS());
        }
        Utils.Log("Media driver recieved incompatible movement curve to convert to serial curve", LogLevel.Warning);
        return null;
    }
}
