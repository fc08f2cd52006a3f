/// <summary>
/// Shared part of the trigger axes: a target only on the frame the input crosses in the chosen
/// direction, null on every other frame.
/// </summary>
public abstract class AbstractTriggerControlAxis : AbstractControlAxis
{
    private bool? wasActive;

    protected IAnimatableDriverTarget MakeTarget(IAnimatableDriver driver, bool active, bool fireOnRise, bool fireOnFall)
    {
        bool fire = false;
        if (wasActive != null)
        {
            fire = (fireOnRise && active && !wasActive.Value) || (fireOnFall && !active && wasActive.Value);
        }
        wasActive = active;

        if (!fire)
        {
            return null;
        }
        if (onInputCallback != null)
        {
            onInputCallback();
        }
        return new TriggerDriverTarget(driver);
    }

    public override int GetNumerOfExpectedBindings()
    {
        return 1;
    }
}
