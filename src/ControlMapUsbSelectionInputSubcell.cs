/*
 * A row in the control tree of the input selection modal, either a plain heading for a parent
 * group or a selectable Input System control. Indentation comes from cloned spacer objects, and a
 * ping image shows while the control is actuated; heading rows have no control, so Update skips
 * them. Select binds the control to the edited map and closes the modal.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

public class ControlMapUsbSelectionInputSubcell : MonoBehaviour {

    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private GameObject spacerTemplate;
    [SerializeField] private Image pingImage;
    [SerializeField] private CanvasGroup canvasGroup;

    private UnityEngine.InputSystem.InputControl control;
    private LiveControlMapEditInstance editInstance;

    public void Configure(string parentName, int parentDepth) {
        nameText.text = parentName;
        SetSpace(parentDepth);
    }

    public void Configure(UnityEngine.InputSystem.InputControl control, LiveControlMapEditInstance editInstance, int parentDepth, List<LiveInputUtilities.ControlValueType> forcedControlTypeIfAny) {
        this.control = control;
        this.editInstance = editInstance;
        nameText.text = control.displayName;

        SetSpace(parentDepth);

        // A null list accepts any value type; otherwise a control whose type is not listed stays
        // visible but not interactable.
        if (forcedControlTypeIfAny != null) {
            var thisType = LiveInputUtilities.GetControlValueTypeForControl(control);
            if (!forcedControlTypeIfAny.Contains(thisType)) {
                canvasGroup.interactable = false;
            }
        }
    }

    private void Update() {
        if (control != null) {
            pingImage.gameObject.SetActive(control.IsActuated());
        }
    }

    private void SetSpace(int depth) {
        // Each clone goes to sibling index 0, so depth 2 puts two spacers before the label; the
        // template is hidden afterwards in every case.
        if (depth > 0) {
            spacerTemplate.SetActive(true);
            for (int i = 0; i < depth; i++) {
                Instantiate(spacerTemplate, spacerTemplate.transform.parent).transform.SetSiblingIndex(0);
            }
        }
        spacerTemplate.SetActive(false);
    }

    public void Select() {
        editInstance.DirectSetInputControlOnMap(control);

        EventsManager.Instance.SendEvent(
            new UIEvent_HideControlInputSelectionModal());
    }

}
