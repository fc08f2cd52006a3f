/*
 * Runs a two-step calibration for one motor, a wiggle step followed by a main calibration step.
 * Configure checks out an asset bundle, loads the calibration project for the current bolt key,
 * finds the entry matching the motor's serial identifier and configures both steps; if any lookup
 * fails it logs and returns, leaving the steps unconfigured. The step counter and button
 * visibility move together through NextStep and Back, and Next stays disabled until the wiggle
 * step calls MarkStepDone. Done saves the offset, Cancel restores the one cached at Configure, and
 * losing the connection closes the menu with a modal.
 */
using UnityEngine;
using JalveVio.Core.UI;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using DG.Tweening;

public class BoltCalibrationMenu : BaseMenu, IAssetBundleCheckOut
{
	[SerializeField]
	private BoltCalibrationStep_Wiggle wiggleStep;
	
	[SerializeField]
	private BoltCalibrationStep_MainCalibration mainCalibrationStep;

	[SerializeField]
	private JalveVioButton nextButton, doneButton, backButton, cancelButton;

	Motor motor;

	int step = 0;
	private AssetBundle checkoutAssetBundle;

	/// <summary>
	/// Offset from before calibration began; null means the motor had no calibration, which Cancel
	/// uses to choose between resetting and restoring.
	/// </summary>
	int? cachedOffset = null;

	public void Configure(Motor motor)
	{
		this.motor = motor;
		cachedOffset = motor.boltCalibrationOffset;
		// The menu is passed as the checkout owner; OnDestroy releases the checkout using the same
		// path and owner.
		checkoutAssetBundle = StreamingAssetManager.Instance.CheckoutAssetBundle(StreamingAssetManager.Instance.GetBoltProjectAssetBundlePath(), this);

		if (checkoutAssetBundle == null)
		{
			Debug.LogError("Cannot load asset bundle " + StreamingAssetManager.Instance.GetBoltProjectAssetBundlePath());
			return;
		}

		BoltCalibrationData_Project calibrationProject = null;
		
		try 
		{
			calibrationProject = checkoutAssetBundle.LoadAsset<BoltCalibrationData_Project>("Calibration_" + ProjectDefaults.Instance.defaults.BoltKey);
		}
		catch
		{
			Debug.LogError("Cannot load asset bundle calibration project resource");
			return;
		}
		
		BoltCalibrationData_Motor calibrationMotor = null;

		// The first entry whose identifier matches is used.
		foreach(BoltCalibrationData_Motor motorData in calibrationProject.motors)
		{
			if(motorData.identifier == motor.GetSerialIdentifier())
			{
				calibrationMotor = motorData;
				break;
			}
		}

		if(calibrationMotor == null)
		{
			Debug.LogError("Cannot load asset bundle calibration motor resource");
			return;
		}

		wiggleStep.Configure(motor, this, calibrationMotor);
		mainCalibrationStep.Configure(motor, this, calibrationMotor);

		mainCalibrationStep.SetActive(false);
		wiggleStep.SetActive(true);

		nextButton.gameObject.SetActive(true);
		cancelButton.gameObject.SetActive(true);
		backButton.gameObject.SetActive(false);
		doneButton.gameObject.SetActive(false);

		// Next stays disabled until the wiggle sequence completes and calls MarkStepDone.
		nextButton.desiredInteractableState = false;
	}

	public override void OnDestroy()
	{
		// The manager may already be gone during teardown, so the release is skipped in that case.
		if(StreamingAssetManager.Instance != null)
        {
            StreamingAssetManager.Instance.RemoveAssetBundleCheckout(StreamingAssetManager.Instance.GetBoltProjectAssetBundlePath(), this);
        }
		base.OnDestroy();
	}

	public void Update()
	{
		if(motor == null)
		{
			return;
		}

		// Checked every frame while the menu is open, so a dropped connection is caught without
		// any event.
		if(!motor.LiveAndFullyConnected())
		{
			GenericModalData data = new GenericModalData("Calibration Canceled", "Connetion to the servo/driver was lost. Calibration canceled.");

			EventsManager.Instance.SendEvent(new UIEvent_HideBoltCalibration());
			EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(data));
		}
	}

	public void MarkStepDone()
	{
		nextButton.desiredInteractableState = true;
	}

	public void NextStep()
	{
		// Step 0 is the wiggle step; advancing swaps to the main step and replaces Cancel and Next
		// with Back and Done.
		if(step == 0)
		{
			wiggleStep.SetActive(false);
			mainCalibrationStep.SetActive(true);

			cancelButton.gameObject.SetActive(false);
			backButton.gameObject.SetActive(true);
			nextButton.gameObject.SetActive(false);
			doneButton.gameObject.SetActive(true);
		}
		step++;
	}

	public void Back()
	{
		// Step 1 is the main step; going back restores the wiggle layout, with Next visible again.
		if(step == 1)
		{
			mainCalibrationStep.SetActive(false);
			wiggleStep.SetActive(true);

			cancelButton.gameObject.SetActive(true);
			backButton.gameObject.SetActive(false);
			nextButton.gameObject.SetActive(true);
			doneButton.gameObject.SetActive(false);
		}
		step--;
	}

	public void Done()
	{
		// A motor that never received an offset is given 0 here, so HasValue becomes true and the
		// status button shows it as calibrated.
		if(!motor.boltCalibrationOffset.HasValue)
		{
			motor.boltCalibrationOffset = 0;
		}

		ProjectDefaults.Instance.SerializedBoltCalibrationPreference(motor);
		EventsManager.Instance.SendEvent(new UIEvent_HideBoltCalibration());
	}

	public void Cancel()
	{
		// Three cases: no offset before but one now means reset; an offset before is written back
		// as it was; no offset before or after means nothing to undo.
		if(!cachedOffset.HasValue && motor.boltCalibrationOffset.HasValue)
		{
			motor.ResetBoltCalibration();
		}
		else if(cachedOffset.HasValue)
		{
			motor.SetBoltCalibration(cachedOffset.Value);
		}

		EventsManager.Instance.SendEvent(new UIEvent_HideBoltCalibration());
	}
}
