/*
 * Shows one binding of a control map: its display name and a connected or disconnected icon.
 * Configure fills the view and registers for events. HandleEvent refreshes the view when the map's
 * device connection changes, and OnDestroy unregisters.
 */
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using UnityEngine;

namespace JalveVio.Bottango
{
    public class ControlMapConfiguration_PartAndMappingBindingSubscell : MonoBehaviour, IEventResponder
    {
        [SerializeField] private GameObject connectedIcon;
        [SerializeField] private GameObject disconnectedIcon;
        [SerializeField] private TextMeshProUGUI bindingPath;

        private ILiveControlMap map;
        private int bindingIndex;

        public void Configure(ILiveControlMap map, int bindingIndex)
        {
            this.map = map;
            this.bindingIndex = bindingIndex;

            bindingPath.text = map.GetBindingDisplayName(bindingIndex);
            UpdateConnectionState();

            EventsManager.Instance.RegisterResponder(this, true);
        }

        public void OnDestroy()
        {
            // Unregistering is skipped when the manager's instance is null.
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public void UpdateConnectionState()
        {
            // Exactly one icon is active, chosen by the same connection query. The display name is
            // re-read as well, so the label stays current whenever this runs.
            connectedIcon.SetActive(map.BindingConnected(bindingIndex));
            disconnectedIcon.SetActive(!map.BindingConnected(bindingIndex));
            bindingPath.text = map.GetBindingDisplayName(bindingIndex);
        }

        public void Rebind()
        {
            ControlSchemeManager.Instance.RebindInputOnMapAndBindingIndex(map, bindingIndex);
        }

        public void HandleEvent(Core.Events.BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_ControlMapDeviceConnectionStateChanged changedEvent
                && map == changedEvent.controlMap)
            {
                UpdateConnectionState();
            }
        }
    }
}
