/*
 * Wizard stage that creates a second controller named "Nova" and waits for it to connect to a
 * board that reports "NOVA". StartStage creates the controller, sets its port strategy to
 * NamedBoard with the search list { "NOVA" }, configures the status widgets and sets it live.
 * Update keeps it live. Status and module events for nova refresh the text and run CheckIfReady,
 * which calls onReady once the controller is connected to NOVA. CancelStage deletes nova and sets
 * the default controller's port settings to FirstAvailable with an empty list.
 */
using CalveVan;
using System;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using UnityEngine;
using JalveVio.Bottango;

public class Menu_ProWirelessModal_Stage2 : MonoBehaviour, IProWirelessModalStage, IEventResponder
{
	[SerializeField] private TweenedTransitionableObject transition;
	private Action onReady;
	[SerializeField] private TMPro.TextMeshProUGUI connectionStatusText;
	[SerializeField] private ControllerStatusIndicator statusIndicator;
	[SerializeField] private HardwareMenuDriverUpdateFirmwareButtonView updateFirmwareButtonView;

	/// <summary>
	/// Null until StartStage creates it; Update skips work while it is null.
	/// </summary>
	SerialController nova;

	public void CancelStage()
	{
		// Removes the controller made in StartStage, then gives the default controller the same
		// port settings that stage 1's CancelStage uses.
		SerialCommsManager.Instance.DeleteController(nova, false, true);
		SerialCommsManager.Instance.GetMetaDataForController(SerialCommsManager.Instance.GetDefaultController()).communicationTypeMetaData.portConnectionMetaData.portStrategy = USBPortConnectionMetaData.PortStrategy.FirstAvailable;
		SerialCommsManager.Instance.GetMetaDataForController(SerialCommsManager.Instance.GetDefaultController()).communicationTypeMetaData.portConnectionMetaData.searchNamedBoards = new System.Collections.Generic.List<string>();
	}

	private void OnEnable()
	{
		EventsManager.Instance.RegisterResponder(this);
	}

	private void OnDisable()
	{
		if (EventsManager.Instance != null)
		{
			EventsManager.Instance.RegisterResponder(this, false);
		}
	}

	public void Configure(Action onReady)
	{
		this.onReady = onReady;
	}

	public void EndStage()
	{
		transition.Hide();
	}

	public void StartStage()
	{
		updateFirmwareButtonView.gameObject.SetActive(false);

		//create nova	
		nova = SerialCommsManager.Instance.CreateController("Nova");

		SerialCommsManager.Instance.GetMetaDataForController(nova).communicationTypeMetaData.portConnectionMetaData.portStrategy = USBPortConnectionMetaData.PortStrategy.NamedBoard;
		SerialCommsManager.Instance.GetMetaDataForController(nova).communicationTypeMetaData.portConnectionMetaData.searchNamedBoards = new List<string>() { "NOVA" };

		statusIndicator.Configure(nova, false);
		updateFirmwareButtonView.Configure(nova);
		// The search settings are set before the controller goes live, so its first connection
		// attempt already looks for the NOVA board.
		SerialCommsManager.Instance.SetControllerLive(nova, true);
		transition.Show();
	}

	public void HandleEvent(BaseEvent baseEvent)
	{
		switch (baseEvent)
		{
			case UIEvent_ControllerStatusChanged @event:
				if (@event.serialController == nova)
				{
					connectionStatusText.text = DriverStatusDescriptionUtil.GetDriverStatus(nova, false);
					CheckIfReady();
				}
				break;
			case UIEvent_ControllerModulesUpdated @event:
				if (@event.serialController == nova)
				{
					connectionStatusText.text = DriverStatusDescriptionUtil.GetDriverStatus(nova, false);
					CheckIfReady();
				}
				break;
		}
	}

	private void Update()
	{
		// While nova is null there is nothing to keep live.
		if (nova == null) return;

		if (!nova.IsLive)
		{
			SerialCommsManager.Instance.SetControllerLive(nova, true);
		}
	}

	private void CheckIfReady()
	{
		SerialControllerStatus status = SerialCommsManager.Instance.GetMetaDataForController(nova).Status;
		switch (status)
		{
			case SerialControllerStatus.Connected:
				// Only a connection that reports the board name "NOVA" counts as ready.
				if (SerialCommsManager.Instance.GetMetaDataForController(nova).communicationTypeMetaData.sharedSerialAPIMetadata.namedBoard == "NOVA")
				{
					onReady.Invoke();
				}
				updateFirmwareButtonView.gameObject.SetActive(false);
				break;
			case SerialControllerStatus.BadVersion:
			// These statuses mean the firmware needs attention, so the update button is shown
			// instead.
			case SerialControllerStatus.NeedsUpdate:
			case SerialControllerStatus.NeedsUpdateFromBootloader:
				updateFirmwareButtonView.gameObject.SetActive(true);
				break;
			default:
				updateFirmwareButtonView.gameObject.SetActive(false);
				break;
		}
	}
}
