using JalveVio.Bottango;

/// <summary>
/// Undo step for a new driver. Undo deletes it and keeps its metadata, so redo puts back the same
/// controller and settings at its old index. A driver made for a new part's effectors
/// (createdForEffectors) is undone before that part and keeps them in its metadata, so redo finds
/// them on it again; any other driver hands effectors still on it to another compatible driver.
/// </summary>
public class ControllerCreatedCommandState : SerialControllerCommandState
{
    public int index;
    public bool createdForEffectors;
    private SerialControllerMetaData metaData;

    public ControllerCreatedCommandState(CalveVan.SerialController controller, int index, bool createdForEffectors)
    {
        this.controller = controller;
        this.index = index;
        this.createdForEffectors = createdForEffectors;
        metaData = GetMetaData();
    }

    public override void Apply()
    {
        if (!SerialCommsManager.Instance.GetAllControllers().Contains(controller))
        {
            SerialCommsManager.Instance.RestoreController(controller, metaData, index);
        }
    }

    public override void Revert()
    {
        if (SerialCommsManager.Instance.GetAllControllers().Contains(controller))
        {
            metaData = GetMetaData();
            SerialCommsManager.Instance.DeleteController(controller, !createdForEffectors, true);
        }
    }

    public override string GetName()
    {
        return "Driver Created";
    }
}
