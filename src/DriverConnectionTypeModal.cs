/*
 * Modal that hosts the connection-type stage for one serial controller. Configure shows the stage
 * and passes it the controller and this modal; Close sends the hide event for this modal.
 */
using JalveVio.Core.UI;
using CalveVan;
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;

public class DriverConnectionTypeModal : BaseMenu
{
    private SerialController controller;

	[SerializeField]
	private GameObject typeStageParent;
	[SerializeField]
	private DriverConnectionTypeModal_TypeStage typeStage;

	public void Configure(SerialController controller)
	{
		this.controller = controller;

		typeStageParent.SetActive(true);
		typeStage.Configure(controller, this);
	}
	
	public void Close()
	{
		EventsManager.Instance.SendEvent(new UIEvent_HideDriverConnectionTypeModal());
	}
}
