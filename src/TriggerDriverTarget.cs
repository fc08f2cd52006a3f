using Newtonsoft.Json;

/// <summary>
/// A target that fires a trigger event once; it carries no value.
/// </summary>
public class TriggerDriverTarget : IAnimatableDriverTarget
{
    /// <summary>
    /// Not serialized; restored through RebuildAfterDesierialization after loading.
    /// </summary>
    [JsonIgnore]
    public IAnimatableDriver animatableDriver;

    public TriggerDriverTarget(IAnimatableDriver animatableDriver)
    {
        this.animatableDriver = animatableDriver;
    }

    public TriggerDriverTarget() { }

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
        return other is TriggerDriverTarget && (other as TriggerDriverTarget).animatableDriver == animatableDriver;
    }

    public IAnimatableDriverTarget Clone()
    {
        return new TriggerDriverTarget(animatableDriver);
    }
}
