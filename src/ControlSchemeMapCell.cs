/*
 * A cell in the control scheme modal for one live control map, showing its part's name and icon,
 * one binding row per binding index, a live toggle and a settings button. Configure builds the
 * binding rows from a hidden template and registers the cell for events, and OnDestroy removes
 * that registration. When a device connection change names this cell's map, each binding row
 * refreshes. Delete removes the map from the active scheme, or from the first scheme if none is
 * active, and announces the deletion.
 */
using System;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

public class ControlSchemeMapCell : MonoBehaviour, IEventResponder {

    [SerializeField]
    private TextMeshProUGUI animatableName;

    [SerializeField]
    private Image animatableIcon;

    [SerializeField]
    private SerializedIconProvider iconProvider;

    [SerializeField]
    private ControlSchemeMapCellBindingSubobject bindingSubobjectTemplate;

    [SerializeField]
    private GameObject onOffParent;

    [SerializeField]
    private GameObject obscuredParent;

    [SerializeField]
    private JalveVioButton settingsButton;

    [SerializeField]
    private JalveVioToggle liveToggle;

    private ILiveControlMap map;
    private List<ControlSchemeMapCellBindingSubobject> spawnedBindings = new List<ControlSchemeMapCellBindingSubobject>();

    public void Configure(ILiveControlMap map, ControlScheme controlScheme) {
        this.map = map;
        animatableName.text = (map.animatable as JalveVio.Bottango.Articulation.Part).Name;
        iconProvider.SetIcon(animatableIcon, (map.animatable as JalveVio.Bottango.Articulation.Part));

        // The template is switched on only while clones are made so each copy starts active, then
        // hidden so only the copies show.
        bindingSubobjectTemplate.gameObject.SetActive(true);
        foreach (var bindingIndex in map.GetAllBindingIndexes(true)) {
            var bindingSubobject = Instantiate(bindingSubobjectTemplate.gameObject, bindingSubobjectTemplate.transform.parent).GetComponent<ControlSchemeMapCellBindingSubobject>();
            bindingSubobject.Configure(map, bindingIndex);
            spawnedBindings.Add(bindingSubobject);
        }
        bindingSubobjectTemplate.gameObject.SetActive(false);

        EventsManager.Instance.RegisterResponder(this, true);

        // A map obscured in this scheme shows the obscured view instead of the on/off controls,
        // and its settings button is disabled.
        bool obscured = controlScheme.GetObscuredControlMaps().Contains(map);
        onOffParent.SetActive(!obscured);
        obscuredParent.SetActive(obscured);

        settingsButton.desiredInteractableState = !obscured;

        DelayedCallManager.Instance.NextFrameCall(() => liveToggle.SetState(map.Live, false));
    }

    private void UpdateObscured() {
        var controlScheme = ControlSchemeManager.Instance.activeControlScheme;
        if (controlScheme == null) {
            controlScheme = ControlSchemeManager.Instance.controlSchemes[0];
        }
    }

    public void OnDestroy() {
        // The events manager may already be gone during teardown, so deregistration is skipped
        // when its instance is null.
        if (EventsManager.Instance != null) {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void Settings() {
        ControlSchemeManager.Instance.SettingsMap(map);
    }

    public void HandleEvent(BaseEvent baseEvent) {
        if (baseEvent is UIEvent_ControlMapDeviceConnectionStateChanged cmEvent) {
            // Events for other maps are ignored; only this cell's rows re-read connection state
            // and display names.
            if (map == cmEvent.controlMap) {
                foreach (var subobject in spawnedBindings) {
                    subobject.UpdateConnectionState();
                }
            }
        }
    }

    public void HandleLiveToggle(bool on) {
        if (on) {
            map.SetLive();
        } else {
            map.SetNotLive();
        }
    }

    public void Delete() {
        if (ControlSchemeManager.Instance.activeControlScheme == null) {
            ControlSchemeManager.Instance.controlSchemes[0].DeregisterControlMap(map);
        }else {
            ControlSchemeManager.Instance.activeControlScheme.DeregisterControlMap(map);
        }

        EventsManager.Instance.SendEvent(
            new UIEvent_ControlMapDeleted(map));
    }
}
