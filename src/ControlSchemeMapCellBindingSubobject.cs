/*
 * A row under a control map cell showing one binding's display name and whether its device is
 * connected; UpdateConnectionState re-reads both from the map by the stored binding index, so the
 * parent cell can refresh it on connection events.
 */
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Utility;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ControlSchemeMapCellBindingSubobject : MonoBehaviour {

    [SerializeField]
    private GameObject connectedIcon;

    [SerializeField]
    private GameObject disconnectedIcon;

    [SerializeField]
    private TextMeshProUGUI bindingPath;

    private ILiveControlMap map;
    private int bindingIndex;

    public void Configure(ILiveControlMap map, int bindingIndex) {
        this.map = map;
        this.bindingIndex = bindingIndex;

        bindingPath.text = map.GetBindingDisplayName(bindingIndex);
        UpdateConnectionState();
    }

    public void UpdateConnectionState() {
        connectedIcon.SetActive(map.BindingConnected(bindingIndex));
        disconnectedIcon.SetActive(!map.BindingConnected(bindingIndex));
        bindingPath.text = map.GetBindingDisplayName(bindingIndex);
    }

}
