/*
 * A menu that lets the user choose the active control scheme from a dropdown with a leading "None"
 * entry. It also dims itself while other interactions are under way. Configure rebuilds the
 * options from the scheme manager's list, so dropdown index n refers to list entry n - 1 in both
 * Configure and SetSelectedScheme. HandleEvent re-runs Configure when a scheme is created, renamed
 * or made active. The isBinding flag stops the end of an indication from re-enabling the panel
 * while control map editing is still in progress.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;

public class ControlSchemeSelectionPanel : BaseMenu
{
    [SerializeField] GameObject noSchemesWarning = null;
    [SerializeField] TMP_Dropdown schemeDropdown = null;
    [SerializeField] CanvasGroup canvasGroup = null;

    bool isBinding = false;

    public override void Configure()
    {
        // With no schemes, only the warning is shown, and the hidden dropdown keeps its old
        // options.
        noSchemesWarning.SetActive(ControlSchemeManager.Instance.controlSchemes.Count == 0);
        schemeDropdown.gameObject.SetActive(ControlSchemeManager.Instance.controlSchemes.Count > 0);

        if (ControlSchemeManager.Instance.controlSchemes.Count > 0)
        {
            schemeDropdown.ClearOptions();
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
            // "None" takes index 0, which pushes every scheme one slot down.
            options.Add(new TMP_Dropdown.OptionData("None"));
            foreach (var scheme in ControlSchemeManager.Instance.controlSchemes)
            {
                options.Add(new TMP_Dropdown.OptionData(scheme.name));
            }
            schemeDropdown.options = options;
            if (ControlSchemeManager.Instance.activeControlScheme == null)
            {
                schemeDropdown.SetValueWithoutNotify(0);
            }
            else
            {
                // The +1 skips the "None" entry. If the active scheme is missing from the list,
                // IndexOf returns -1 and the dropdown shows "None".
                schemeDropdown.SetValueWithoutNotify(ControlSchemeManager.Instance.controlSchemes.IndexOf(ControlSchemeManager.Instance.activeControlScheme) + 1);
            }
        }
    }

    public void EditControlSchemes()
    {
        EventsManager.Instance.SendEvent(new UIEvent_ShowEditControlSchemeModal());
        // Opening the scheme editor marks the save state dirty.
        StudioSaveLoad.SetSaveStateDirty();
    }

    public void SetSelectedScheme(int index)
    {
        // Index 0 clears the active scheme. Index 2, for example, selects controlSchemes[1].
        if (index == 0)
        {
            ControlSchemeManager.Instance.SetActiveControlScheme(null);
        }
        else
        {
            ControlSchemeManager.Instance.SetActiveControlScheme(ControlSchemeManager.Instance.controlSchemes[index - 1]);
        }
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        // The base class handles the event before this panel reacts.
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ControlSchemeCreated ||
            baseEvent is UIEvent_ActiveControlSchemeChanged ||
            baseEvent is UIEvent_ControlSchemeNameChanged)
        {
            Configure();
        }
        else if (baseEvent is UIEvent_BeginIndication)
        {
            canvasGroup.interactable = false;
            canvasGroup.alpha = 0.5f;
        }
        else if (baseEvent is UIEvent_EndIndication)
        {
            // An indication that ends during map editing leaves the panel disabled. Only
            // UIEvent_ControlMapEditingEnded re-enables it in that case.
            if (!isBinding)
            {
                canvasGroup.interactable = true;
                canvasGroup.alpha = 1;
            }
        }
        else if (baseEvent is UIEvent_ControlMapEditingBegan)
        {
            canvasGroup.interactable = false;
            // Sets the flag that makes the indication-end branch above leave the panel disabled.
            isBinding = true;
            canvasGroup.alpha = 0.5f;
        }
        else if (baseEvent is UIEvent_ControlMapEditingEnded)
        {
            canvasGroup.interactable = true;
            isBinding = false;
            canvasGroup.alpha = 1;
        }
    }
}
