/*
 * The modal for choosing and editing control schemes: selecting and renaming the scheme, listing
 * its control maps as cells, and editing its type, capture, blend and pre/post-recording settings.
 * Every action works on the scheme from GetControlScheme, which is the active scheme, else the
 * first scheme, else null. Edits write straight to that scheme and send
 * UIEvent_ActiveControlSchemeViewDetailsChanged, while events for deleted maps and for scheme
 * changes, creation and removal rebuild the matching parts of the view. The content area fades and
 * slides in with DOTween when the shown scheme changes.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

public class ControlSchemeModal : BaseMenu {

    [SerializeField]
    private GameObject editParent;

    [SerializeField]
    private GameObject emptyWarningParent;

    [SerializeField]
    private JalveVioButton deleteButton;

    [SerializeField]
    private JalveVioButton duplicateButton;

    [SerializeField]
    private JalveVioButton practiceButton;

    [SerializeField]
    private TMP_Dropdown schemeTypeDropdown;

    [SerializeField]
    private TMP_Dropdown selectedSchemeDropdown;

    [SerializeField]
    private TMP_Dropdown schemeCaptureBehaviorDropdown;

    [SerializeField]
    private TMP_Dropdown schemePrePostRecordingDropdown;

    [SerializeField]
    private JalveVioToggle blendToggle;

    [SerializeField]
    private CanvasGroup selectedSchemeCanvasGroup;

    [SerializeField]
    private StudioStringInputField schemeNameField;

    [SerializeField]
    private StudioFloatInputField curveFitErrorInput;

    [SerializeField]
    private GameObject emptySchemeWarning;

    [SerializeField]
    private ControlSchemeMapCell mapCellTemplate;

    [SerializeField]
    private GameObject controlsParent;

    [SerializeField]
    private ModeTab controlsTab;

    [SerializeField]
    private GameObject controlsTabNose;

    [SerializeField]
    private GameObject settingsParent;

    [SerializeField]
    private ModeTab settingsTab;

    [SerializeField]
    private GameObject settingsTabNose;

    [SerializeField]
    private CanvasGroup selectionTransitionCanvasGroup;

    [SerializeField]
    private GameObject schemePrePostRecordingParent;

    [SerializeField]
    private GameObject schemeWhenStartParent;

    [SerializeField]
    private GameObject schemeBlendParent;

    /// <summary>
    /// Cells keyed by the map they show, so a deleted-map event can find and destroy the right one;
    /// replaced in full by UpdateEditContent.
    /// </summary>
    private Dictionary<ILiveControlMap, ControlSchemeMapCell> spawnedCells = new Dictionary<ILiveControlMap, ControlSchemeMapCell>();

    /// <summary>
    /// Fallback order is active scheme, then first scheme, then null; the setters below dereference
    /// the result and so assume at least one scheme exists.
    /// </summary>
    private ControlScheme GetControlScheme() {
        if (ControlSchemeManager.Instance.activeControlScheme != null) {
            return ControlSchemeManager.Instance.activeControlScheme;
        }
        if (ControlSchemeManager.Instance.controlSchemes.Count > 0) {
            return ControlSchemeManager.Instance.controlSchemes[0];
        }
        return null;
    }

    public override void Configure() {
        UpdateWarningView();
        UpdateSelectionOptions(GetControlScheme());
        // Edit content reads the scheme's fields, so it is built only when a scheme exists.
        if (ControlSchemeManager.Instance.controlSchemes.Count > 0) {
            UpdateEditContent(GetControlScheme());
        }
        // Also hides the template when there are no schemes and UpdateEditContent never ran.
        mapCellTemplate.gameObject.SetActive(false);
        ShowControlsTab();
    }

    /// <summary>
    /// The two tab methods mirror each other: each shows its own panel, tab highlight and nose
    /// object and hides the other's.
    /// </summary>
    public void ShowControlsTab() {
        controlsParent.SetActive(true);
        controlsTab.SetActive(true);
        controlsTabNose.SetActive(true);

        settingsParent.SetActive(false);
        settingsTab.SetActive(false);
        settingsTabNose.SetActive(false);
    }

    public void ShowSettingsTab() {
        controlsParent.SetActive(false);
        controlsTab.SetActive(false);
        controlsTabNose.SetActive(false);

        settingsParent.SetActive(true);
        settingsTab.SetActive(true);
        settingsTabNose.SetActive(true);

        UpdateSettings(GetControlScheme());
    }

    /// <summary>
    /// index is the dropdown position, which matches controlSchemes order because
    /// UpdateSelectionOptions adds one option per scheme in that order.
    /// </summary>
    public void SelectControlScheme(int index) {
        ControlSchemeManager.Instance.SetActiveControlScheme(ControlSchemeManager.Instance.controlSchemes[index]);
        TweenNewContent();
    }

    /// <summary>
    /// While a tween runs, further calls return without restarting it; the flag clears in the
    /// move's OnComplete.
    /// </summary>
    private void TweenNewContent() {
        if (tweenInProgress) {
            return;
        }

        // Content starts transparent and 20 units below its resting position, then fades to full
        // alpha and moves back up over 0.35 seconds.
        selectionTransitionCanvasGroup.alpha = 0.0f;
        selectionTransitionCanvasGroup.DOFade(1.0f, 0.35f);

        var originalPos = selectionTransitionCanvasGroup.transform.localPosition;
        selectionTransitionCanvasGroup.transform.localPosition = new Vector3(originalPos.x, originalPos.y - 20, originalPos.z);
        selectionTransitionCanvasGroup.transform.DOLocalMove(originalPos, 0.35f).OnComplete(() => tweenInProgress = false);

        tweenInProgress = true;
    }

    private bool tweenInProgress;

    /// <summary>
    /// With zero schemes the edit area is swapped for the empty warning and delete, duplicate and
    /// practice are disabled; any count above zero reverses all of it.
    /// </summary>
    private void UpdateWarningView() {
        editParent.SetActive(ControlSchemeManager.Instance.controlSchemes.Count > 0);
        emptyWarningParent.SetActive(ControlSchemeManager.Instance.controlSchemes.Count == 0);

        deleteButton.desiredInteractableState = ControlSchemeManager.Instance.controlSchemes.Count > 0;
        duplicateButton.desiredInteractableState = ControlSchemeManager.Instance.controlSchemes.Count > 0;
        practiceButton.desiredInteractableState = ControlSchemeManager.Instance.controlSchemes.Count > 0;
    }

    /// <summary>
    /// Options are rebuilt on each call; with no schemes one placeholder option is shown and the
    /// dropdown is disabled and dimmed to half alpha.
    /// </summary>
    private void UpdateSelectionOptions(ControlScheme schemeToSelect) {
        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

        if (ControlSchemeManager.Instance.controlSchemes.Count == 0) {
            options.Add(new TMP_Dropdown.OptionData("No Input Schemes"));
            selectedSchemeDropdown.interactable = false;
            selectedSchemeCanvasGroup.alpha = 0.5f;
        }else {
            selectedSchemeDropdown.interactable = true;
            selectedSchemeCanvasGroup.alpha = 1.0f;

            foreach (var item in ControlSchemeManager.Instance.controlSchemes) {
                options.Add(new TMP_Dropdown.OptionData(item.name));
            }
        }

        selectedSchemeDropdown.ClearOptions();
        selectedSchemeDropdown.AddOptions(options);

        // SetValueWithoutNotify moves the selection without firing the dropdown's value-changed
        // callback.
        if (ControlSchemeManager.Instance.controlSchemes.Count > 0 && schemeToSelect != null) {
            selectedSchemeDropdown.SetValueWithoutNotify(ControlSchemeManager.Instance.controlSchemes.IndexOf(schemeToSelect));
        }
    }

    public void HandleClose() {
        EventsManager.Instance.SendEvent(
           new UIEvent_HideEditControlSchemeModal());
    }

    public void CreatControlScheme() {
        ControlScheme scheme = ControlSchemeManager.Instance.CreateNewControlScheme();
        ControlSchemeManager.Instance.SetActiveControlScheme(scheme);

        UpdateWarningView();
        UpdateSelectionOptions(scheme);
        UpdateEditContent(scheme);
    }

    private void UpdateEditContent(ControlScheme scheme) {
        // The closures capture this scheme, so the field keeps editing it until UpdateEditContent
        // runs for another scheme.
        schemeNameField.Configure(
           () => scheme.name,
           (string val) => {
               scheme.name = val;
           },
           () => null,
           (ICommandState cs, string val) => { },
           null
           );

        // Clearing first keeps one handler instead of one per scheme ever shown; on focus end the
        // dropdown is rebuilt to show the new name.
        schemeNameField.OnFocusEnd = null;
        schemeNameField.OnFocusEnd += () => {
            UpdateSelectionOptions(scheme);
            EventsManager.Instance.SendEvent(
                new UIEvent_ControlSchemeNameChanged());
        };

        foreach (var item in spawnedCells.Keys) {
            GameObject.Destroy(spawnedCells[item].gameObject);
        }
        spawnedCells = new Dictionary<ILiveControlMap, ControlSchemeMapCell>();

        if (scheme.GetControlMaps(true).Count > 0) {
            mapCellTemplate.gameObject.SetActive(true);
            foreach (var controlMap in scheme.GetControlMaps(true)) {
                var cellObject = Instantiate(mapCellTemplate.gameObject, mapCellTemplate.transform.parent);
                var newCell = cellObject.GetComponent<ControlSchemeMapCell>();
                newCell.Configure(controlMap, scheme);
                // Instantiate appends the clone as the last child, and moving it back one keeps
                // the parent's previous last child at the end: with children [template, X], two
                // clones end as [template, c1, c2, X].
                cellObject.transform.SetSiblingIndex(cellObject.transform.GetSiblingIndex() - 1);
                spawnedCells.Add(controlMap, newCell);
            }
            mapCellTemplate.gameObject.SetActive(false);
            emptySchemeWarning.SetActive(false);
        }else {
            emptySchemeWarning.SetActive(true);
        }

        UpdateSettings(scheme);
    }

    /// <summary>
    /// Snapshot schemes and blended schemes both hide the pre/post-recording row; only a
    /// non-blended live scheme shows it, with its stored behavior selected.
    /// </summary>
    private void UpdateSettings(ControlScheme scheme) {
        if (scheme.controlSchemeType == ControlScheme.ControlSchemeType.Snapshot) {
            schemePrePostRecordingParent.SetActive(false);

        } else {
            if (scheme.blendInOut) {
                schemePrePostRecordingParent.SetActive(false);
            } else {
                schemePrePostRecordingParent.SetActive(true);
                switch (scheme.SchemePrePostRecordingBehavior) {
                    case ControlScheme.PrePostRecordingBehavior.ShowInput:
                        schemePrePostRecordingDropdown.SetValueWithoutNotify(0);
                        break;
                    case ControlScheme.PrePostRecordingBehavior.PlayAnimation:
                        schemePrePostRecordingDropdown.SetValueWithoutNotify(1);
                        break;
                }
            }
        }

        // Dropdown indexes map to values by position: 0 OnEnterRecord, 1 OnFirstInput, 2 Rehersal,
        // the same mapping SetCaptureBehavior reverses.
        switch (scheme.captureBehavior) {
            case ControlScheme.CaptureBehavior.OnEnterRecord:
                schemeCaptureBehaviorDropdown.SetValueWithoutNotify(0);
                break;
            case ControlScheme.CaptureBehavior.OnFirstInput:
                schemeCaptureBehaviorDropdown.SetValueWithoutNotify(1);
                break;
            case ControlScheme.CaptureBehavior.Rehersal:
                schemeCaptureBehaviorDropdown.SetValueWithoutNotify(2);
                break;
        }

        // Index 0 is LiveAnimation and 1 is Snapshot; snapshot schemes also hide the blend and
        // when-to-start rows.
        switch (scheme.controlSchemeType) {
            case ControlScheme.ControlSchemeType.LiveAnimation:
                schemeTypeDropdown.SetValueWithoutNotify(0);
                schemeBlendParent.SetActive(true);
                schemeWhenStartParent.SetActive(true);
                break;
            case ControlScheme.ControlSchemeType.Snapshot:
                schemeTypeDropdown.SetValueWithoutNotify(1);
                schemeBlendParent.SetActive(false);
                schemeWhenStartParent.SetActive(false);
                break;
        }

        blendToggle.SetState(scheme.blendInOut, false);

        curveFitErrorInput.Clear();
        curveFitErrorInput.Configure(() => scheme.curveFitError, x => {
            // Values are clamped to 0.0001 through 1 before storing, so 0 becomes 0.0001 and 2.5
            // becomes 1.
            if (x < 0.0001f) { x = 0.0001f; }
            if (x > 1f) { x = 1f; }
            scheme.curveFitError = x;
        },
        () => null,
        (ICommandState cs, float x) => { },
        null);
    }


    public void AddControl() {
        ControlScheme scheme = null;
        if (GetControlScheme() != null) {
            scheme = GetControlScheme();
        } else {
            scheme = ControlSchemeManager.Instance.controlSchemes[0];
        }

        ControlSchemeManager.Instance.BeginAddControl(scheme);
    }

    /// <summary>
    /// Same visibility rule as UpdateSettings: blend on hides the pre/post-recording row, blend off
    /// shows it with the stored behavior selected.
    /// </summary>
    public void SetBlend(bool blend) {
        GetControlScheme().blendInOut = blend;
        if (GetControlScheme().blendInOut) {
            schemePrePostRecordingParent.SetActive(false);
        }else {
            schemePrePostRecordingParent.SetActive(true);
            switch (GetControlScheme().SchemePrePostRecordingBehavior) {
                case ControlScheme.PrePostRecordingBehavior.ShowInput:
                    schemePrePostRecordingDropdown.SetValueWithoutNotify(0);
                    break;
                case ControlScheme.PrePostRecordingBehavior.PlayAnimation:
                    schemePrePostRecordingDropdown.SetValueWithoutNotify(1);
                    break;
            }
        }
        EventsManager.Instance.SendEvent(
            new UIEvent_ActiveControlSchemeViewDetailsChanged());
    }

    /// <summary>
    /// 0 is ShowInput and 1 is PlayAnimation, matching the dropdown order in UpdateSettings; other
    /// values change nothing.
    /// </summary>
    public void SetPrePostBehavior(int value) {
        switch (value) {
            case 0:
                GetControlScheme().SetPrePostRecordingBehavior(ControlScheme.PrePostRecordingBehavior.ShowInput);
                break;
            case 1:
                GetControlScheme().SetPrePostRecordingBehavior(ControlScheme.PrePostRecordingBehavior.PlayAnimation);
                break;
        }
    }

    /// <summary>
    /// LiveAnimation restores the blend and start rows and shows pre/post-recording only when blend
    /// is off; Snapshot hides all three. Other values leave the type unchanged but still send the
    /// event.
    /// </summary>
    public void SetControlSchemeType(int value) {
        switch (value) {
            case 0:
                GetControlScheme().controlSchemeType = ControlScheme.ControlSchemeType.LiveAnimation;
                schemeBlendParent.SetActive(true);
                schemeWhenStartParent.SetActive(true);
                if (GetControlScheme().blendInOut) {
                    schemePrePostRecordingParent.SetActive(false);
                } else {
                    schemePrePostRecordingParent.SetActive(true);
                }
                break;
            case 1:
                GetControlScheme().controlSchemeType = ControlScheme.ControlSchemeType.Snapshot;
                schemeBlendParent.SetActive(false);
                schemeWhenStartParent.SetActive(false);
                schemePrePostRecordingParent.SetActive(false);
                break;
        }

        EventsManager.Instance.SendEvent(
           new UIEvent_ActiveControlSchemeViewDetailsChanged());
    }

    public void SetCaptureBehavior(int value) {
        switch (value) {
            case 0:
                GetControlScheme().captureBehavior = ControlScheme.CaptureBehavior.OnEnterRecord;
                break;
            case 1:
                GetControlScheme().captureBehavior = ControlScheme.CaptureBehavior.OnFirstInput;
                break;
            case 2:
                GetControlScheme().captureBehavior = ControlScheme.CaptureBehavior.Rehersal;
                break;
            default:
                return;
        }

        EventsManager.Instance.SendEvent(
           new UIEvent_ActiveControlSchemeViewDetailsChanged());
    }

    /// <summary>
    /// Base handling runs first; a deleted map's cell is then destroyed if shown here, an
    /// active-scheme change rebuilds content or the empty view, and creation or removal only
    /// refreshes the dropdown and replays the tween.
    /// </summary>
    public override void HandleEvent(BaseEvent baseEvent) {
        base.HandleEvent(baseEvent);
        if (baseEvent is UIEvent_ControlMapDeleted mapDeleted) {
            if (spawnedCells.ContainsKey(mapDeleted.controlMap)) {
                GameObject.Destroy(spawnedCells[mapDeleted.controlMap].gameObject);
                spawnedCells.Remove(mapDeleted.controlMap);
                emptySchemeWarning.SetActive(GetControlScheme().GetControlMaps(true).Count == 0);
            }
        }else if (baseEvent is UIEvent_ActiveControlSchemeChanged) {
            // With no scheme left only the warning view is updated, since edit content needs a
            // scheme.
            if (GetControlScheme() == null) {
                UpdateWarningView();
            }else {
                UpdateEditContent(GetControlScheme());
            }
            UpdateSelectionOptions(GetControlScheme());
            TweenNewContent();
        }else if (baseEvent is UIEvent_ControlSchemeCreated || baseEvent is UIEvent_ControlSchemeRemoved) {
            UpdateSelectionOptions(GetControlScheme());
            TweenNewContent();
        }
    }

    public void Practice() {
        ControlSchemeManager.Instance.Practice();
    }

    /// <summary>
    /// Both pass the current scheme from GetControlScheme to the manager and leave the view
    /// untouched here.
    /// </summary>
    public void  DeleteSelected() {
        ControlSchemeManager.Instance.DeleteControlScheme(GetControlScheme());
    }

    public void DuplicateSelected() {
        ControlSchemeManager.Instance.DuplicateControlScheme(GetControlScheme());
    }
}
