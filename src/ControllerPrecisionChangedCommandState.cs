/// <summary>
/// Undo step for a driver's curve signal precision; like the edit itself, each step stops the
/// controller so old and new precision are never mixed.
/// </summary>
public class ControllerPrecisionChangedCommandState : SerialControllerCommandState
{
    public DriverSignalPrecision oldPrecision;
    public DriverSignalPrecision newPrecision;

    public ControllerPrecisionChangedCommandState(CalveVan.SerialController controller, DriverSignalPrecision oldPrecision, DriverSignalPrecision newPrecision)
    {
        this.controller = controller;
        this.oldPrecision = oldPrecision;
        this.newPrecision = newPrecision;
    }

    public override void Apply()
    {
        SetPrecision(newPrecision);
    }

    public override void Revert()
    {
        SetPrecision(oldPrecision);
    }

    private void SetPrecision(DriverSignalPrecision precision)
    {
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.driverSignalPrecision = precision;
        JalveVio.Bottango.SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldPrecision == newPrecision;
    }

    public override string GetName()
    {
        return "Driver Signal Precision";
    }
}
