/*
 * Wizard stage that moves the first registered controller over to a board that reports the name
 * "SOLAR". StartStage sets the controller's port strategy to NamedBoard with the search list {
 * "SOLAR" } and then stops it. Update sets it live again whenever it is not live. Status and
 * module events for this controller refresh the status text and run CheckIfReady. CheckIfReady
 * calls onReady once the controller is connected to SOLAR, and shows the firmware button for
 * version problems. CancelStage restores FirstAvailable with an empty list and stops the
 * controller.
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

public class Menu_ProWirelessModal_Stage1 : MonoBehaviour, IProWirelessModalStage, IEventResponder
{
	[SerializeField] private TweenedTransitionableObject transition;
	[SerializeField] private TMPro.TextMeshProUGUI connectionStatusText;
	[SerializeField] private ControllerStatusIndicator statusIndicator;
	[SerializeField] private HardwareMenuDriverUpdateFirmwareButtonView updateFirmwareButtonView;

	private Action onReady;
	/// <summary>
	/// Set in Configure to the first controller in GetAllControllers; it stays null, and Update
	/// does nothing, until then.
	/// </summary>
	SerialController solar;

	public void CancelStage()
	{
		// Restores the port settings that StartStage changed: the FirstAvailable strategy and an
		// empty named-board list.
		SerialCommsManager.Instance.GetMetaDataForController(solar).communicationTypeMetaData.portConnectionMetaData.portStrategy = USBPortConnectionMetaData.PortStrategy.FirstAvailable;
		SerialCommsManager.Instance.GetMetaDataForController(solar).communicationTypeMetaData.portConnectionMetaData.searchNamedBoards = new System.Collections.Generic.List<string>();
		SerialCommsManager.Instance.StopController(solar);
    }

    private void OnEnable()
    {
		// The responder is registered only while the object is enabled, so status events reach
		// this stage only while it is active.
		EventsManager.Instance.RegisterResponder(this);
	}

	private void OnDisable()
	{
        // Guards against the events manager no longer existing when this object is disabled.
        if (EventsManager.Instance != null)
        {
			EventsManager.Instance.RegisterResponder(this, false);
        }
	}

	public void Configure(Action onReady)
    {
		this.onReady = onReady;
		// Requires at least one controller to exist. The wizard's Configure runs this for every
		// stage before stage 1 starts, so solar is set by then.
		solar = SerialCommsManager.Instance.GetAllControllers()[0];
	}

	public void EndStage()
	{
		transition.Hide();
	}

	public void StartStage()
	{
		transition.Show();
		statusIndicator.Configure(solar, false);
		updateFirmwareButtonView.Configure(solar);
		connectionStatusText.text = DriverStatusDescriptionUtil.GetDriverStatus(solar, false);
		updateFirmwareButtonView.gameObject.SetActive(false);

		SerialCommsManager.Instance.GetMetaDataForController(solar).communicationTypeMetaData.portConnectionMetaData.portStrategy = USBPortConnectionMetaData.PortStrategy.NamedBoard;
		SerialCommsManager.Instance.GetMetaDataForController(solar).communicationTypeMetaData.portConnectionMetaData.searchNamedBoards = new List<string>() { "SOLAR" };
		// After this stop, Update sets the controller live again on the next frame where IsLive is
		// false, so it reconnects with the named-board settings.
		SerialCommsManager.Instance.StopController(solar);
	}

    private void Update()
    {
		if(solar == null) return;

		// Runs every frame, so a controller that drops out of live is brought back on the next
		// frame.
		if(!solar.IsLive)
        {
			SerialCommsManager.Instance.SetControllerLive(solar, true);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
	{
		switch (baseEvent)
		{
			case UIEvent_ControllerStatusChanged @event:
				if (@event.serialController == solar)
				{
					connectionStatusText.text = DriverStatusDescriptionUtil.GetDriverStatus(solar, false);
					CheckIfReady();
				}
				break;
			case UIEvent_ControllerModulesUpdated @event:
				if (@event.serialController == solar)
				{
					connectionStatusText.text = DriverStatusDescriptionUtil.GetDriverStatus(solar, false);
					CheckIfReady();
				}
				break;
		}
	}

	private void CheckIfReady()
    {
		SerialControllerStatus status = SerialCommsManager.Instance.GetMetaDataForController(solar).Status;
        switch (status)
        {
			case SerialControllerStatus.Connected:
				// Being connected is not enough; the connected board must report "SOLAR", so a
				// different board on the port does not advance the wizard.
				if (SerialCommsManager.Instance.GetMetaDataForController(solar).communicationTypeMetaData.sharedSerialAPIMetadata.namedBoard == "SOLAR")
				{
                    onReady.Invoke();
                }

				updateFirmwareButtonView.gameObject.SetActive(false);
				break;
			case SerialControllerStatus.BadVersion:
			// These statuses point to a firmware mismatch, so the update button is offered.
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
