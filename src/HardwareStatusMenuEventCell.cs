/*
 * Shows one event caster in the hardware status list with its name, live toggle, serial identifier
 * and icon, and lets the user set it live or select it. Configure must run first. This cell does
 * not subscribe to events, so its toggle and text change only through its own calls.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class HardwareStatusMenuEventCell : MonoBehaviour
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
    private SerializedIconProvider iconProvider;

    [SerializeField]
    private Image icon;

    private EventCaster eventCaster;

    public void Configure(EventCaster eventCaster)
    {
        this.eventCaster = eventCaster;
        this.statusIndicator.Configure(eventCaster);        
        nameText.text = eventCaster.Name;

        liveToggle.SetState(eventCaster.live, false);
        liveStatusText.text = eventCaster.live ? "LIVE" : "OFF";

        identifierText.text = "Identifier: " + eventCaster.GetSerialIdentifier(); 
        iconProvider.SetIcon(icon, eventCaster);
    }

    public void SetLive(bool live)
    {
        // The request is made first, and the caster's live flag is then read back to see whether
        // it took.
        eventCaster.SetLive(live);
        if(eventCaster.live != live)
        {
            // A refused request to go live snaps the toggle back to off and explains why. A
            // refused request to go off does nothing here, and a result that is neither collision
            // leaves the modal message empty.
            if(live)
            {
                liveToggle.SetState(false, true);

                EffectorPart.CouldGoLiveResult result = eventCaster.GetCouldGoLiveResult();
                string modalMessage = "";
                if (result.result == EffectorPart.CouldGoLiveResult.Result.OtherEffectorCollision)
                {
                    modalMessage = "This effector cannot be set live. It has the same driver and configuration as another motor: " + ((result.collidedEffector) as Part).Name + ".";
                }
                else if (result.result == EffectorPart.CouldGoLiveResult.Result.SelfCollision)
                {
                    modalMessage = "This effector cannot be set live. It has the the same pin used more than once.";
                }
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Can't set this motor live", modalMessage)));
            }
        }
        else
        {
            // Only a change that took effect is broadcast.
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(eventCaster, eventCaster.live));
        }
    }

    public void SelectEffector()
    {
        // Selecting the caster switches to Configure mode, selects the part and then sets the
        // camera zoom.
        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Configure);
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(eventCaster);
        CameraControl.Instance.SetZoom();
    }
}
