/*
 * Drives the firmware upload button for one selected serial controller. It shows, hides, enables
 * or disables the button and sets the indicator animator's "State" integer from the driver's
 * status and from any upload running on the shared loader. Configure stores the controller and its
 * metadata and calls UpdateForDriverStatus, which runs again on status-change and upload-ended
 * events. A click goes through HandleUpload, which may show a confirmation modal and then sends an
 * event asking for an upload type. The reply event builds an UploadConfig for
 * HardwareArduinoLoader.Instance, which reports back through HandleUploadStateChanged and
 * HandleUploadProgressChanged. selectedMetaData is read without a null check, so Configure must
 * run before those paths.
 */
using TMPro;
using UnityEngine;
using JalveVio.Core.Events;
using System;
using DG.Tweening;
using JalveVio.Core.UI;
using CalveVan;
using JalveVio.Bottango.UI;
using JalveVio.Bottango;

public class HardwareMenuDriverUpdateFirmwareButtonView : MonoBehaviour, IEventResponder
{
    /// <summary>
    /// These are written to the "State" integer of uploadProgressAnimator. NONE is used when this
    /// controller should show no indicator: another controller is uploading, or this driver is in a
    /// failed or unknown state.
    /// </summary>
    private const int UPLOAD_ANIMATOR_STATE_GOOD = 0;
    private const int UPLOAD_ANIMATOR_STATE_CONNECTING = 1;
    private const int UPLOAD_ANIMATOR_STATE_PROGRESS = 2;
    private const int UPLOAD_ANIMATOR_STATE_WARNING = 3;
    private const int UPLOAD_ANIMATOR_STATE_ERROR = 4;
    private const int UPLOAD_ANIMATOR_STATE_NONE = 5;

    [SerializeField] private TextMeshProUGUI uploadButtonText;
    [SerializeField] private Animator uploadProgressAnimator;
    [SerializeField] private TextMeshProUGUI uploadProgressText;
    [SerializeField] private CanvasGroup canvasGroup;

    /// <summary>
    /// Records whether Hide ran last, so Show and Hide only start a fade on a real change. It
    /// starts false, so the first Hide fades out and the first Show does nothing.
    /// </summary>
    private bool hidden = false;

    /// <summary>
    /// Looked up once in Configure. When this controller's upload ends, the Status written here is
    /// the value broadcast in UIEvent_ControllerStatusChanged.
    /// </summary>
    private SerialControllerMetaData selectedMetaData;
    private SerialController selectedController;

    private bool setCallbacksOnLoader;

    public void OnEnable()
    {
        EventsManager.Instance.RegisterResponder(this);
        // Keeps the indicator's current animator state across disable and re-enable instead of
        // letting Unity reset it to the default state.
        uploadProgressAnimator.keepAnimatorStateOnDisable = true;
    }

    public void OnDisable()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }

        // Drops the loader callbacks only when this view has flagged that it set them and an
        // upload config still exists.
        if(setCallbacksOnLoader && HardwareArduinoLoader.Instance.uploadConfig != null)
        {
            HardwareArduinoLoader.Instance.uploadConfig.ClearCallbacks();
        }
    }

    public void Configure(SerialController selectedController)
    {
        this.selectedController = selectedController;
        // The metadata must be fetched before UpdateForDriverStatus, which reads its communication
        // type and status.
        this.selectedMetaData = SerialCommsManager.Instance.GetMetaDataForController(selectedController);
        UpdateForDriverStatus();
    }

    /// <summary>
    /// Relay peers, which talk through a wireless bridge, get a warning modal first; other drivers
    /// go to BeginUploadSelection. Both paths end in UIEvent_BeginSelectArduinoUploadType. The
    /// upload itself starts only when UIEvent_SelectedDriverFirmwareUploadType comes back in
    /// HandleEvent.
    /// </summary>
    public void HandleUpload()
    {
        if(selectedMetaData.IsRelayPeer())
        {
            ShowRelayPeerUploadWarning();
        }
        else
        {
            BeginUploadSelection();
        }
    }

    private void BeginUploadSelection()
    {
        // A connected driver is already working, so the selection event is sent only from the
        // modal's confirm action. The return stops the event from also being sent at once without
        // confirmation.
        if(selectedMetaData.Status == SerialControllerStatus.Connected)
        {
            GenericModalData modalData = new GenericModalData("Reupload Arduino Driver?", "Your hardware appears to be connected and in a working state. Are you sure you want to reupload the stock Bottango driver?", () =>
            {
                EventsManager.Instance.SendEvent(new UIEvent_BeginSelectArduinoUploadType(selectedController));
            });
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
            return;
        }
        EventsManager.Instance.SendEvent(new UIEvent_BeginSelectArduinoUploadType(selectedController));
    }

    private void ShowRelayPeerUploadWarning()
    {
        GenericModalData modalData = new GenericModalData("Upload Firmware via Wireless Bridge?",
            "This driver is set to communicate via a wireless bridge. " +
            "Though you can choose to upload the driver firmware wirelessly, compared to a direct USB connection it will take a very long time and will not succeed as reliably." +
            "\n\n" +
            "It's recommended that you set the driver back to communicate via USB serial, and then upload the firmware with a direct USB connection.");
        // Only the left button gets an action. Choosing "Cancel" sends no event, so no upload type
        // selection begins.
        modalData.buttonType = GenericModalData.ButtonType.TwoButtons;
        modalData.buttonLeftText = "Upload Wirelessly";
        modalData.buttonRightText = "Cancel";
        modalData.onButtonLeftAction = () =>
        {
            EventsManager.Instance.SendEvent(new UIEvent_BeginSelectArduinoUploadType(selectedController));
        };
        EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
    }



    /// <summary>
    /// used for initial creation of a project driver, and updating after a firmware upload
    /// </summary>
    private void UpdateForDriverStatus(bool uploadEnded = false)
    {
        // While any upload is running, the button stays non-interactive, whichever controller owns
        // the upload. An upload that has just ended still holds the loader's config.
        if(!uploadEnded && HardwareArduinoLoader.Instance.uploadConfig != null)
        {
            // If this controller owns the running upload, the loader's last state is replayed
            // first so the indicator shows the current stage at once. This view's handlers are
            // then attached so later state and progress changes reach it.
            if (HardwareArduinoLoader.Instance.uploadConfig.controller == selectedController)
            {
                HandleUploadStateChanged(HardwareArduinoLoader.Instance.uploadConfig.lastState, HardwareArduinoLoader.Instance.uploadConfig.controller);
                HardwareArduinoLoader.Instance.uploadConfig.SetCallbacks(HandleUploadStateChanged, HandleUploadProgressChanged);
            }
            else
            {
                // Another controller is uploading, so this view shows no indicator but is still
                // disabled below.
                uploadProgressAnimator.SetInteger("State", UPLOAD_ANIMATOR_STATE_NONE);
            }

            DisableInteraction();
        }
        else if (selectedMetaData.communicationType == SerialCommunicationType.Dynamixel ||
            selectedMetaData.communicationType == SerialCommunicationType.NetworkedSockets)
        {
            //no uploads for these boards
            DisableInteraction();
        }
        else
        {
            // For every branch below, the final enable or disable decision is made in one place at
            // the end.
            bool shouldDisableInteraction = false;
            // The loader decides the status. CorrectVersion gives "Reupload" text, state GOOD,
            // shown and enabled. MismatchOrUnknownVersion keeps "Upload" text with state WARNING,
            // shown and enabled. Uploading shows the button disabled and leaves the animator to
            // the state callbacks. Any other value sets NONE, fades out and disables.
            HardwareArduinoLoader.UploadValidState connectedDriverStatus = HardwareArduinoLoader.Instance.GetUploadValidState(selectedController);
            string buttonText = "Upload Bottango Driver";
            if(connectedDriverStatus == HardwareArduinoLoader.UploadValidState.CorrectVersion)
            {
                buttonText = "Reupload Bottango Driver";
            }

            uploadButtonText.text = buttonText;

            if (connectedDriverStatus == HardwareArduinoLoader.UploadValidState.MismatchOrUnknownVersion || connectedDriverStatus == HardwareArduinoLoader.UploadValidState.CorrectVersion)
            {
                //normal drivers just connected to studio
                if (hidden)
                {
                    Show();//interaction will be handled below
                }

                if (connectedDriverStatus == HardwareArduinoLoader.UploadValidState.CorrectVersion)
                {
                    uploadProgressAnimator.SetInteger("State", UPLOAD_ANIMATOR_STATE_GOOD);
                }
                else //warning for unknown/mismatch state
                {
                    uploadProgressAnimator.SetInteger("State", UPLOAD_ANIMATOR_STATE_WARNING);
                }
            }
            else if (connectedDriverStatus == HardwareArduinoLoader.UploadValidState.Uploading)
            {
                //driver uploading from another view/driver, or
                //driver uploaded for a failed driver in another view
                if (hidden)
                {
                    Show();//interaction will be handled below
                }
                // The animator is left untouched here; state callbacks from the loader drive it.
                shouldDisableInteraction = true;
            }
            else //failed upload states for this driver, or unknown
            {
                shouldDisableInteraction = true;
                uploadProgressAnimator.SetInteger("State", UPLOAD_ANIMATOR_STATE_NONE);
                Hide();
            }

            if (shouldDisableInteraction)
            {
                DisableInteraction();
            }
            else
            {
                EnableInteraction();
            }
        }        
    }

    /// <summary>
    /// Registered on the loader's UploadConfig as the state callback, together with the controller
    /// that owns the upload. For a controller other than the selected one, the view re-runs
    /// UpdateForDriverStatus or shows CONNECTING instead of its own progress.
    /// </summary>
    private void HandleUploadStateChanged(ArduinoUploader.State state, SerialController controller)
    {
        switch (state)
        {
            // Reaching this state counts as the end of a successful upload. The controller is made
            // live and its status is set to UploadingSuccess before the events go out, so
            // listeners read the new status. The button is then re-enabled.
            case ArduinoUploader.State.ResetWithInitialDataBaud:
                if(controller != selectedController)
                {
                    UpdateForDriverStatus();
                }
                else
                {
                    uploadProgressAnimator.SetInteger("State", UPLOAD_ANIMATOR_STATE_CONNECTING);
                    SerialCommsManager.Instance.SetControllerLive(selectedController, true);
                    selectedMetaData.Status = SerialControllerStatus.UploadingSuccess;

                    // Views for other controllers react to this event by refreshing with
                    // uploadEnded true. This view ignores its own copy in HandleEvent.
                    EventsManager.Instance.SendEvent(new UIEvent_FirmwareUploadEnded(selectedController));
                    EventsManager.Instance.SendEvent(new UIEvent_ControllerStatusChanged(selectedController, selectedMetaData.Status));

                    EnableInteraction();
                }                
                break;
            case ArduinoUploader.State.WaitingForInitialDataResponse:
            case ArduinoUploader.State.ResettingToUploadBaud:
                uploadProgressAnimator.SetInteger("State", UPLOAD_ANIMATOR_STATE_CONNECTING);
                break;
            // Only the owning controller shows the progress state; any other controller shows
            // CONNECTING.
            case ArduinoUploader.State.Uploading:
                if (controller != selectedController)
                {
                    uploadProgressAnimator.SetInteger("State", UPLOAD_ANIMATOR_STATE_CONNECTING);
                }
                else
                {
                    uploadProgressAnimator.SetInteger("State", UPLOAD_ANIMATOR_STATE_PROGRESS);
                }
                break;
            // Failed and Error are handled the same way. The status becomes UploadFailed, the same
            // two events are broadcast and the button is re-enabled so another upload can be
            // started.
            case ArduinoUploader.State.Failed:
            case ArduinoUploader.State.Error:
                if(controller != selectedController)
                {
                    UpdateForDriverStatus();
                }
                else
                {
                    uploadProgressAnimator.SetInteger("State", UPLOAD_ANIMATOR_STATE_ERROR);
                    selectedMetaData.Status = SerialControllerStatus.UploadFailed;

                    EventsManager.Instance.SendEvent(new UIEvent_FirmwareUploadEnded(selectedController));
                    EventsManager.Instance.SendEvent(new UIEvent_ControllerStatusChanged(selectedController, selectedMetaData.Status));

                    EnableInteraction();
                }                
                break;
        }
    }


    /// <summary>
    /// progress is treated as a fraction. For example, 0.537 sets the "Progress" float to 0.537 and
    /// the text to FloorToInt(53.7) = "53%". Progress for other controllers is ignored.
    /// </summary>
    private void HandleUploadProgressChanged(double progress, SerialController controller)
    {
        if(controller != selectedController)
        {
            return;
        }

        uploadProgressAnimator.SetFloat("Progress", (float)(progress));
        if (uploadProgressText != null)
        {   
            // Flooring means the text reads "99%" until progress reaches exactly 1.0.
            // uploadProgressText is optional, hence the null check.
            uploadProgressText.text = Mathf.FloorToInt((float)(progress * 100f)) + "%";
        }
    }

    /// <summary>
    /// Re-runs UpdateForDriverStatus, which reads the communication type from the stored metadata.
    /// </summary>
    public void SetCommunicationType(SerialCommunicationType communicationType)
    {
        UpdateForDriverStatus();
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_ControllerStatusChanged eStatus:
                if(eStatus.serialController == selectedController)
                {
                    UpdateForDriverStatus();
                }
                break;
            // Only the view for the chosen controller builds and starts the upload, using the port
            // the metadata last opened. DisableInteraction below runs in every view, matching the
            // rule that any running upload disables all buttons.
            case UIEvent_SelectedDriverFirmwareUploadType eType:
                if(eType.serialController == selectedController)
                {
                    HardwareArduinoLoader.UploadConfig uploadConfig = new HardwareArduinoLoader.UploadConfig();
                    uploadConfig.controller = selectedController;
                    uploadConfig.port = selectedMetaData.LastOpenedPort;
                    uploadConfig.model = eType.model;
                    uploadConfig.includePCA = eType.includePCA;
                    uploadConfig.SetCallbacks(HandleUploadStateChanged, HandleUploadProgressChanged);

                    HardwareArduinoLoader.Instance.Upload(uploadConfig);
                }
                DisableInteraction();
                break;
            // Views for other controllers refresh with uploadEnded true, which skips the
            // running-upload branch even though the loader may still hold the ended upload's
            // config. The owning view has already updated itself in HandleUploadStateChanged.
            case UIEvent_FirmwareUploadEnded eFWUploadEnded:
                if (eFWUploadEnded.serialController != selectedController)
                {
                    UpdateForDriverStatus(true);
                }
                break;
            default: break;
        }
    }

    /// <summary>
    /// Fades the CanvasGroup alpha to 0 over 0.5 seconds with DOTween. This does not change
    /// interactable, which callers set separately.
    /// </summary>
    public void Hide()
    {
        if (!hidden)
        {   
            canvasGroup.DOFade(0f, 0.5f);
        }

        hidden = true;
    }

    /// <summary>
    /// Fades back in over 0.25 seconds, only if the button was hidden.
    /// </summary>
    public void Show()
    {
        if (hidden)
        {
            canvasGroup.DOFade(1f, 0.25f);
        }
        hidden = false;
    }

    public void DisableInteraction()
    {
        // Writes interactable only when it actually changes. EnableInteraction follows the same
        // pattern.
        if (canvasGroup.interactable)
        {
            canvasGroup.interactable = false;
        }
    }

    public void EnableInteraction()
    {
        if (!canvasGroup.interactable)
        {
            canvasGroup.interactable = true;
        }
    }
}
