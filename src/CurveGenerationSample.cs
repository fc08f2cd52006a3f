/// <summary>
/// One recorded driver target at a playback time, from which curves are later fitted.
/// </summary>
public class CurveGenerationSample
{
    public long timeInMS;
    public IAnimatableDriverTarget driverTarget;

    public CurveGenerationSample(long timeInMS, IAnimatableDriverTarget driverTarget)
    {
        this.timeInMS = timeInMS;
        this.driverTarget = driverTarget;
    }
}
