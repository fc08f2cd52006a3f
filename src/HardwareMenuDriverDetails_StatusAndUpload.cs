/*
 * Shows the connection status text and indicator for one serial controller and configures its
 * firmware update button. Configure must run first to set the controller. After that, status
 * change events for that controller refresh only the text. EventsManager registration follows
 * OnEnable and OnDisable, so events that arrive while disabled are not handled.
 */
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango;


public class HardwareMenuDriverDetails_StatusAndUpload : MonoBehaviour, IHardwareMenuDriverDetailsSection, IEventResponder
{

    [SerializeField]
    private ControllerStatusIndicator statusIndicator = null;
    [SerializeField]
    private TextMeshProUGUI statusText = null;

    [SerializeField]
    private HardwareMenuDriverUpdateFirmwareButtonView updateButtonView = null;

    private SerialControllerMetaData selectedMetaData;
    private CalveVan.SerialController selectedController;

    public void OnEnable() {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void OnDisable() {
        // Skips unregistering when EventsManager.Instance is already null.
        if (EventsManager.Instance != null) {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void Configure(CalveVan.SerialController selectedController) {
        this.selectedController = selectedController;
        selectedMetaData = SerialCommsManager.Instance.GetMetaDataForController(selectedController);

        statusIndicator.Configure(selectedController, false);
        updateButtonView.Configure(selectedController);
        statusText.text = DriverStatusDescriptionUtil.GetDriverStatus(selectedController, false);
    }

    /// <summary>
    /// Pause and Resume are empty; this section has no editable fields.
    /// </summary>
    public void Pause() {

    }

    public void Resume() {

    }

    /// <summary>
    /// Passed straight to the update button view.
    /// </summary>
    public void SetCommunicationType(SerialCommunicationType communicationType) {
        updateButtonView.SetCommunicationType(communicationType);
    }

    public void HandleEvent(BaseEvent baseEvent) {
        UIEvent_ControllerStatusChanged statusEvent = baseEvent as UIEvent_ControllerStatusChanged;
        if (statusEvent != null) {
            // Only the text is refreshed; the indicator is configured once, in Configure.
            if (statusEvent.serialController == selectedController) {
                statusText.text = DriverStatusDescriptionUtil.GetDriverStatus(selectedController, false);
            }
        }
    }
}
