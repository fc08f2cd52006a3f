/*
 * Shows one media effector in the hardware status list: its name, live toggle, identifier and,
 * when the driver uses I2S audio, a coloured exported-audio status line. Configure stores the
 * effector and draws once. After that, the status line refreshes whenever a media status update or
 * a live change event names this effector. SetLive tries to change the effector's live state, then
 * either broadcasts the change or reverts the toggle and explains why in a modal.
 */
using CalveVan;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class HardwareStatusMenuMediaCell : MonoBehaviour, IEventResponder
{
    [SerializeField]
    private EffectorStatusIndicator statusIndicator;

    [SerializeField]
    private TMPro.TextMeshProUGUI nameText;

    [SerializeField]
    private JalveVio.Core.UI.JalveVioToggle liveToggle;

    [SerializeField]
    private TMPro.TextMeshProUGUI liveStatusText;

    [SerializeField]
    private TMPro.TextMeshProUGUI identifierText;

    [SerializeField]
    private TMPro.TextMeshProUGUI i2sStatusText;

    /// <summary>
    /// These are the text colours for the I2S status line; they default to black and can be set per
    /// instance because the fields are serialized.
    /// </summary>
    [SerializeField]
    private Color RedColorText = Color.black;

    [SerializeField]
    private Color YellowColorText = Color.black;

    [SerializeField]
    private Color GreenColorText = Color.black;   

    private BotMediaEffector mediaEffector;

    private void OnEnable()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDisable()
    {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void Configure(BotMediaEffector mediaEffector)
    {
        this.mediaEffector = mediaEffector;

        statusIndicator.Configure(mediaEffector);

        nameText.text = mediaEffector.GetName();

        liveToggle.SetState(mediaEffector.live, false);
        liveStatusText.text = mediaEffector.live ? "LIVE" : "OFF";

        identifierText.text = "Identifier: " + mediaEffector.GetSerialIdentifier();

        UpdateI2SStatusText();
    }

    private void UpdateI2SStatusText()
    {
        // The status line is shown only for effectors whose driver uses I2S audio, and it is
        // hidden for all others.
        if(mediaEffector.AssociatedDriverIsI2SAudio())
        {
            I2SExportedAudioStatus status = mediaEffector.GetI2SExportedAudioStatus();

            // Status values above 5 hide the status line. Red is applied only for Red; any other
            // colour leaves the previous text colour in place.
            if ((int)status <= 5)
            {
                i2sStatusText.gameObject.SetActive(true);
                i2sStatusText.text = I2SExportedAudioStatusUIHelper.GetShortDescriptionForStatus(status);
                var color = I2SExportedAudioStatusUIHelper.GetColorForStatus(status);
                if (color == StatusIndicatiorColor.Green)
                {
                    i2sStatusText.color = GreenColorText;
                }
                else if (color == StatusIndicatiorColor.Yellow)
                {
                    i2sStatusText.color = YellowColorText;
                }
                else if (color == StatusIndicatiorColor.Red)
                {
                    i2sStatusText.color = RedColorText;
                }
            }
            else
            {
                i2sStatusText.gameObject.SetActive(false);
            }
        }
        else
        {
            i2sStatusText.gameObject.SetActive(false);
        }
    }

    public void SetLive(bool live)
    {        
        mediaEffector.SetLive(live);
        // As in the event cell, the live flag is read back after the request. Only a refused
        // request to go live reverts the toggle and opens the modal.
        if (mediaEffector.live != live)
        {
            if (live)
            {
                liveToggle.SetState(false, true);

                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Can't set this media live", "This media has the same identifier and/or pin as another effector. Please give it a unique identifier (and pin if setting hardware pin) in order to set it live.")));
            }
        }
        else
        {
            // This cell also listens for the live change it broadcasts, so the I2S line refreshes
            // when the event arrives.
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(mediaEffector, mediaEffector.live));
        }
    }

    public void SelectEffector()
    {
        // Selecting a media effector only switches the dispatcher into Media mode, with no part
        // selection or camera change.
        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Media);
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if(baseEvent is UIEvent_MediaEffectorStatusUpdated mediaStatusUpdated)
        {
            if(mediaStatusUpdated.mediaEffector == this.mediaEffector)
            {
                UpdateI2SStatusText();
            }
        }
        else if (baseEvent is UIEvent_EffectorLiveChanged effectorLiveChanged)
        {
            if (effectorLiveChanged.effector == this.mediaEffector)
            {
                UpdateI2SStatusText();
            }
        }
    }    
}
