using System.Collections.Generic;
using CalveVan;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for a driver's connection type. The old type and metadata are passed in before the
/// switch; newCommunicationType and newCommsMetadata are set by the caller after it. The metadata
/// objects themselves are swapped, so each side keeps its own settings. deassociatedEffectors are
/// the effectors the switch moved to other drivers: undo brings them back, redo moves them again.
/// </summary>
public class ControllerCommunicationTypeChangedCommandState : SerialControllerCommandState
{
    public SerialCommunicationType oldCommunicationType;
    public SerialCommunicationType newCommunicationType;
    public ICommunicationTypeMetaData oldCommsMetadata;
    public ICommunicationTypeMetaData newCommsMetadata;
    public List<IHardwareEffector> deassociatedEffectors;

    public ControllerCommunicationTypeChangedCommandState(SerialController controller, SerialCommunicationType oldCommunicationType, ICommunicationTypeMetaData oldCommsMetadata, List<IHardwareEffector> deassociatedEffectors)
    {
        this.controller = controller;
        this.oldCommunicationType = oldCommunicationType;
        this.oldCommsMetadata = oldCommsMetadata;
        this.deassociatedEffectors = deassociatedEffectors ?? new List<IHardwareEffector>();
        newCommunicationType = oldCommunicationType;
        newCommsMetadata = oldCommsMetadata;
    }

    public override void Apply()
    {
        SerialCommsManager.Instance.StopController(controller);
        GetMetaData().communicationTypeMetaData = newCommsMetadata;
        foreach (IHardwareEffector effector in deassociatedEffectors)
        {
            SerialController other = SerialCommsManager.Instance.GetDefaultControllerForHardwareEffector(effector, false, controller);
            if (other != null)
            {
                effector.RegisterWithSerialController(other);
            }
        }
        SendChangedEvents();
    }

    public override void Revert()
    {
        SerialCommsManager.Instance.StopController(controller);
        GetMetaData().communicationTypeMetaData = oldCommsMetadata;
        foreach (IHardwareEffector effector in deassociatedEffectors)
        {
            effector.RegisterWithSerialController(controller);
        }
        SendChangedEvents();
    }

    private void SendChangedEvents()
    {
        EventsManager.Instance.SendEvent(new UIEvent_DriverConnectionTypeChanged(controller));
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldCommunicationType == newCommunicationType && oldCommsMetadata == newCommsMetadata;
    }

    public override string GetName()
    {
        return "Driver Connection Type";
    }
}
