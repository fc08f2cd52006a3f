using JalveVio.Bottango;

/// <summary>
/// Undo step for a new driver. Undo deletes it and keeps its metadata, so redo puts back the same
/// controller and settings at its old index. With reregisterEffectors, effectors still on the
/// driver when it is undone are moved to another compatible driver instead of being dropped.
/// </summary>
public class ControllerCreatedCommandState : SerialControllerCommandState
{
    public int index;
    public bool reregisterEffectors;
    private SerialControllerMetaData metaData;

    public ControllerCreatedCommandState(CalveVan.SerialController controller, int index, bool reregisterEffectors)
    {
        this.controller = controller;
        this.index = index;
        this.reregisterEffectors = reregisterEffectors;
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
            SerialCommsManager.Instance.DeleteController(controller, reregisterEffectors, true);
        }
    }

    public override string GetName()
    {
        return "Driver Created";
    }
}
