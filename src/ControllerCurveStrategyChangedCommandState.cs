/// <summary>
/// Undo step for how a driver is sent curves; each step stops the controller so it reconnects
/// with the strategy in force.
/// </summary>
public class ControllerCurveStrategyChangedCommandState : SerialControllerCommandState
{
    public DriverCurveStrategy oldStrategy;
    public DriverCurveStrategy newStrategy;

    public ControllerCurveStrategyChangedCommandState(CalveVan.SerialController controller, DriverCurveStrategy oldStrategy, DriverCurveStrategy newStrategy)
    {
        this.controller = controller;
        this.oldStrategy = oldStrategy;
        this.newStrategy = newStrategy;
    }

    public override void Apply()
    {
        SetStrategy(newStrategy);
    }

    public override void Revert()
    {
        SetStrategy(oldStrategy);
    }

    private void SetStrategy(DriverCurveStrategy strategy)
    {
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.curveStrategy = strategy;
        JalveVio.Bottango.SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldStrategy == newStrategy;
    }

    public override string GetName()
    {
        return "Driver Curve Strategy";
    }
}
