using System.Collections.Generic;
using JalveVio.Bottango;

/// <summary>
/// Undo step for a deleted driver. Undo restores the same controller with its metadata at its old
/// index and moves back the effectors that the deletion handed to other drivers.
/// </summary>
public class ControllerDeletedCommandState : SerialControllerCommandState
{
    public int index;
    public SerialControllerMetaData metaData;
    public List<IHardwareEffector> effectors;

    public ControllerDeletedCommandState(CalveVan.SerialController controller, int index, SerialControllerMetaData metaData, List<IHardwareEffector> effectors)
    {
        this.controller = controller;
        this.index = index;
        this.metaData = metaData;
        this.effectors = effectors ?? new List<IHardwareEffector>();
    }

    public override void Apply()
    {
        if (SerialCommsManager.Instance.GetAllControllers().Contains(controller))
        {
            effectors = SerialCommsManager.Instance.DeleteController(controller, true, true);
        }
    }

    public override void Revert()
    {
        if (!SerialCommsManager.Instance.GetAllControllers().Contains(controller))
        {
            SerialCommsManager.Instance.RestoreController(controller, metaData, index);
        }
        foreach (IHardwareEffector effector in effectors)
        {
            effector.RegisterWithSerialController(controller);
        }
    }

    public override string GetName()
    {
        return "Driver Deleted";
    }
}
