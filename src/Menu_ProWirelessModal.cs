/*
 * Runs a four-step setup wizard whose steps are the objects behind stage0GO to stage3GO. Configure
 * hands every stage the same OnStageReady callback, then resets the view so that only stage 0 is
 * visible. HandleNext moves the stage counter forward, lights the matching light, ends the
 * previous stage and starts the next one. The Next or Done button stays disabled until the running
 * stage calls OnStageReady. Cancel opens a confirmation modal, and its default action cancels the
 * current stage and hides the wizard.
 */
using System;
using JalveVio.Core;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using UnityEngine;
using JalveVio.Bottango.UI;

public class Menu_ProWirelessModal : BaseMenu
{
	[SerializeField] private JalveVioButton nextButton;
	[SerializeField] private JalveVioButton doneButton;
	[SerializeField] private TweenedTransitionableObject[] lights;

	[SerializeField] private GameObject check;

	[SerializeField] private GameObject stage0GO;
	private IProWirelessModalStage stage0;

	[SerializeField] private GameObject stage1GO;
	private IProWirelessModalStage stage1;

	[SerializeField] private GameObject stage2GO;
	private IProWirelessModalStage stage2;

	[SerializeField] private GameObject stage3GO;
	private IProWirelessModalStage stage3;

	/// <summary>
	/// Index of the running stage, from 0 to 3; HandleNext can push it to 4, which only ends the
	/// wizard.
	/// </summary>
	int stage;

	/// <summary>
	/// Resets to stage 0 with only the first light on. The stage field is reset here as well.
	/// </summary>
	public override void Configure()
	{
		base.Configure();
		stage = 0;

		stage0 = stage0GO.GetComponent<IProWirelessModalStage>();
		stage0.Configure(OnStageReady);
		stage0GO.SetActive(true);

		stage1 = stage1GO.GetComponent<IProWirelessModalStage>();
		stage1.Configure(OnStageReady);
		stage1GO.SetActive(false);

		stage2 = stage2GO.GetComponent<IProWirelessModalStage>();
		stage2.Configure(OnStageReady);
		stage2GO.SetActive(false);

		stage3 = stage3GO.GetComponent<IProWirelessModalStage>();
		stage3.Configure(OnStageReady);
		stage3GO.SetActive(false);

		nextButton.gameObject.SetActive(true);
		doneButton.gameObject.SetActive(false);
		check.SetActive(false);

		// Light i marks stage i, so the lights array needs at least four entries.
		lights[0].Show(false);
		lights[1].Hide(false);
		lights[2].Hide(false);
		lights[3].Hide(false);
	}

	/// <summary>
	/// This callback is shared by all four stages, so it uses the stage field to pick which button
	/// to enable.
	/// </summary>
	void OnStageReady()
	{
		check.SetActive(true);

		if(stage == 3)
        {
			doneButton.desiredInteractableState = true;
        }
        else
        {
			nextButton.desiredInteractableState = true;
		}
	}

	public void Cancel()
    {
		Action defaultAction = () =>
		{
			// Stage 0 has nothing to undo, so only stages 1 to 3 are cancelled before the hide
			// event is sent.
			if (stage == 1)
			{
				stage1.CancelStage();
			}
			else if (stage == 2)
			{
				stage2.CancelStage();
			}
			else if (stage == 3)
			{
				stage3.CancelStage();
			}

			EventsManager.Instance.SendEvent(new UIEvent_HideSetUpProWireless());
		};

		GenericModalData modalData = new GenericModalData(
			"Cancel Pro Wireless?",
			"Do you want to cancel setting up Pro Kit Wireless, and reverting back to a standard USB connection?",
			defaultAction);
		modalData.buttonLeftText = "Continue Setting Up";
		modalData.buttonRightText = "Cancel and Revert";

		EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
	}

	public void HandleNext()
    {
		// Example: at stage 2, this call makes stage 3, shows lights[3], swaps Next for a disabled
		// Done, ends stage2 and starts stage3. A further call makes stage 4 and only sends the
		// hide event.
		stage++;

		if(stage > 3)
        {
			EventsManager.Instance.SendEvent(new UIEvent_HideSetUpProWireless());
			return;
        }

		lights[stage].Show();
		// The check and the button stay off until the newly started stage reports that it is
		// ready.
		check.SetActive(false);

        if (stage == 3)
        {
            nextButton.gameObject.SetActive(false);
            doneButton.gameObject.SetActive(true);
			doneButton.desiredInteractableState = false;
        }
        else
        {
            nextButton.desiredInteractableState = false;
        }

        if (stage == 1)
		{
			stage0.EndStage();
			stage1.StartStage();
		}
		else if (stage == 2)
		{
			stage1.EndStage();
			stage2.StartStage();
		}
		else if (stage == 3)
		{
			stage2.EndStage();
			stage3.StartStage();
		}
	}
}
