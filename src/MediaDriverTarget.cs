/*
 * A driver target that names one media keyframe and a time in milliseconds from the start of that
 * keyframe. Equivalence compares every field, and Clone builds a new instance over the same driver
 * and keyframe. The driver is excluded from JSON, so after deserialization
 * RebuildAfterDesierialization has to restore it before GetAnimatableDriver returns anything
 * useful.
 */
using UnityEngine;

using DG.Tweening;
using Newtonsoft.Json;
using JalveVio.Bottango;

public class MediaDriverTarget : IAnimatableDriverTarget
{
    [JsonIgnore]
    public IAnimatableDriver animatableDriver;
    public MediaKeyframe parentKeyframe;
    public long timeFromStart;

    public MediaDriverTarget(IAnimatableDriver animatableDriver, MediaKeyframe parentKeyframe, long timeFromStart)
    {
        this.animatableDriver = animatableDriver;
        this.parentKeyframe = parentKeyframe;
        this.timeFromStart = timeFromStart;
    }

    public MediaDriverTarget() { }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public void RebuildAfterDesierialization(IAnimatableDriver driver)
    {
        this.animatableDriver = driver;
    }

    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        // The driver and keyframe are compared by reference and the time by value.
        return other is MediaDriverTarget &&
            (other as MediaDriverTarget).animatableDriver == this.animatableDriver &&
            (other as MediaDriverTarget).parentKeyframe == this.parentKeyframe &&
            (other as MediaDriverTarget).timeFromStart == this.timeFromStart;
    }

    public IAnimatableDriverTarget Clone()
    {
        return new MediaDriverTarget(animatableDriver, parentKeyframe, timeFromStart);
    }
}
