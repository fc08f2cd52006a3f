/// <summary>
/// Shared part of the on/off axes: Hold follows the input, Toggle flips the state on each press.
/// </summary>
public abstract class AbstractOnOffControlAxis : AbstractControlAxis
{
    private bool wasPressed;
    private bool? toggledOn;

    /// <summary>
    /// Turns the pressed state of the input into an on/off target.
    /// </summary>
    protected IAnimatableDriverTarget MakeTarget(IAnimatableDriver driver, bool pressed, bool toggle, bool inverted)
    {
        bool on;
        if (toggle)
        {
            if (toggledOn == null)
            {
                toggledOn = driver != null && driver.GetCurrentTarget() is OnOffDriverTarget current && current.on;
            }
            if (pressed && !wasPressed)
            {
                toggledOn = !toggledOn.Value;
            }
            on = toggledOn.Value;
        }
        else
        {
            on = pressed != inverted;
        }
        wasPressed = pressed;

        if (onInputCallback != null && cachedPreInputTarget is OnOffDriverTarget preInput && preInput.on != on)
        {
            onInputCallback();
        }
        return new OnOffDriverTarget(driver, on);
    }

    public override int GetNumerOfExpectedBindings()
    {
        return 1;
    }
}
