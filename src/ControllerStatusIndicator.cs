/*
 * Status light for one serial controller, showing either the controller's own status or, for
 * relay-peer controllers when asked, the secondary port's last status. It registers for events in
 * Awake, before Configure runs, so primary status events are ignored until a controller is
 * assigned. Configure and Refresh read the current status from SerialCommsManager metadata, and
 * events push later changes.
 */
using CalveVan;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using JalveVio.Bottango;

public class ControllerStatusIndicator : StatusIndicator, IEventResponder
{
	private SerialController associatedController;

	private bool showSecondaryRelayPortStatus;

    private void Awake()
    {
		EventsManager.Instance.RegisterResponder(this);
    }

	private void OnDestroy()
	{
		if(EventsManager.Instance != null)
		{
			EventsManager.Instance.RegisterResponder(this, false);
		}
	}

	public void HandleEvent(BaseEvent baseEvent)
	{
		UIEvent_ControllerStatusChanged controllerStatusChanged = baseEvent as UIEvent_ControllerStatusChanged;

		if(controllerStatusChanged != null)
		{
			// A primary status event counts only in primary mode and only for this indicator's own
			// controller.
			if(!showSecondaryRelayPortStatus && associatedController != null && controllerStatusChanged.serialController == associatedController)
			{
				SetBaseStatusColor(ContollerStatusIndicatorColor.GetColorForStatus(controllerStatusChanged.status));
			}
			return;
		}

		UIEvent_SecondarySerialPortStatusChanged relayPortControllerStatusChanged = baseEvent as UIEvent_SecondarySerialPortStatusChanged;

		if(relayPortControllerStatusChanged != null)
		{
			if(showSecondaryRelayPortStatus)
			{
				SetBaseStatusColor(ContollerStatusIndicatorColor.GetColorForStatus(relayPortControllerStatusChanged.status));
			}
			return;
		}
	}

	public void Configure(SerialController controller, bool showSecondaryRelayPortStatus = false)
	{
		this.associatedController = controller;
		this.showSecondaryRelayPortStatus = showSecondaryRelayPortStatus;
		// Secondary mode applies only when the controller's metadata is relay-peer; otherwise the
		// primary Status is shown.
		if(showSecondaryRelayPortStatus && SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData)
		{
			SetBaseStatusColor(ContollerStatusIndicatorColor.GetColorForStatus(((SerialCommunicationType_RelayPeer_MetaData)SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData).lastSecondaryPortStatus));
		}
		else
		{
			SetBaseStatusColor(ContollerStatusIndicatorColor.GetColorForStatus(SerialCommsManager.Instance.GetMetaDataForController(controller).Status));
		}
	}

	public override void Refresh()
	{
		if(associatedController == null)
		{
			return;
		}

		// Same choice as Configure, re-evaluated against the stored controller and flag.
		if(showSecondaryRelayPortStatus && SerialCommsManager.Instance.GetMetaDataForController(associatedController).communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData)
		{
			SetBaseStatusColor(ContollerStatusIndicatorColor.GetColorForStatus(((SerialCommunicationType_RelayPeer_MetaData)SerialCommsManager.Instance.GetMetaDataForController(associatedController).communicationTypeMetaData).lastSecondaryPortStatus));
		}
		else
		{
			SetBaseStatusColor(ContollerStatusIndicatorColor.GetColorForStatus(SerialCommsManager.Instance.GetMetaDataForController(associatedController).Status));
		}
	}

	public void SetRelayBackup(bool showSecondaryRelayPortStatus)
	{
		// Only the flag changes; the color stays as it is until the next Refresh or matching
		// event.
		this.showSecondaryRelayPortStatus = showSecondaryRelayPortStatus;
	}

	private void SetBaseStatusColor(StatusIndicatiorColor color)
	{
		UpdateStatus(color);
	}
}
