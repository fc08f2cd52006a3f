using Newtonsoft.Json;

/// <summary>
/// A target that switches an on/off event on or off.
/// </summary>
public class OnOffDriverTarget : IAnimatableDriverTarget
{
    /// <summary>
    /// Not serialized; restored through RebuildAfterDesierialization after loading.
    /// </summary>
    [JsonIgnore]
    public IAnimatableDriver animatableDriver;
    public bool on;

    public OnOffDriverTarget(IAnimatableDriver animatableDriver, bool on)
    {
        this.animatableDriver = animatableDriver;
        this.on = on;
    }

    public OnOffDriverTarget() { }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public void RebuildAfterDesierialization(IAnimatableDriver driver)
    {
        animatableDriver = driver;
    }

    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        return other is OnOffDriverTarget
            && (other as OnOffDriverTarget).animatableDriver == animatableDriver
            && (other as OnOffDriverTarget).on == on;
    }

    public IAnimatableDriverTarget Clone()
    {
        return new OnOffDriverTarget(animatableDriver, on);
    }
}
