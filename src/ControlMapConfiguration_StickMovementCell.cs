/*
 * Edits a stick movement axis: its control type, range, inversion, increment speed and smoothing.
 * Configure takes the axis and configuration from the live map. UpdateView then rebuilds the
 * control-type dropdown and shows only the rows that apply to the current type, and the smoothing
 * slider is loaded without raising its change event. Dropdown indices and control types are
 * translated by two explicit mapping methods rather than an enum cast, so those methods fix the
 * option order. When the first input's display name ends in x or y, labels and option text use
 * directions such as Left and Right instead of Min and Max.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class ControlMapConfiguration_StickMovementCell : MonoBehaviour
{
    StickMovementControlAxis controlAxis;
    StickMovementControlAxis_SerializedConfiguration configuration;

    [SerializeField]
    TMP_Dropdown controlTypeDropdown;

    [SerializeField]
    GameObject minMaxParent;
    [SerializeField]
    TextMeshProUGUI minInputLabel;
    [SerializeField]
    StudioFloatInputField minInput;
    [SerializeField]
    TextMeshProUGUI maxInputLabel;
    [SerializeField]
    StudioFloatInputField maxInput;

    [SerializeField]
    GameObject invertedParent;
    [SerializeField]
    JalveVioToggle invertedToggle;

    [SerializeField]
    GameObject speedParent;
    [SerializeField]
    StudioFloatInputField speedInput;

    [SerializeField]
    Slider smoothingSlider;
    [SerializeField]
    TextMeshProUGUI smoothingValueText;

    public void Configure(ILiveControlMap controlMap)
    {
        controlAxis = controlMap.liveControlAxis as StickMovementControlAxis;
        // Both casts assume that the axis is a StickMovementControlAxis carrying a
        // StickMovementControlAxis_SerializedConfiguration.
        configuration = controlAxis.configuration as StickMovementControlAxis_SerializedConfiguration;

        // UpdateView rebuilds the options and selects the value again, so this first selection is
        // replaced right after.
        controlTypeDropdown.SetValueWithoutNotify(ControlTypeToDropdownVal(configuration.controlType));
        UpdateView();

        smoothingSlider.SetValueWithoutNotify(configuration.smoothingMaster);
        UpdateSmoothingText();
    }

    public void SetControlType(int value)
    {
        configuration.controlType = DropdownValToControlType(value);
        UpdateView();
        // The configuration is updated and the view rebuilt before the event is sent.
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapAxisControlTypeChanged(controlAxis));
    }

    public void Invert(bool inverted)
    {
        // This only stores the flag. The toggle is loaded from the configuration when UpdateView
        // shows the Absolute rows.
        configuration.inverted = inverted;
    }

    private void UpdateSmoothingText()
    {
        // Near-zero smoothing shows OFF and anything else shows two decimals. A small nonzero
        // value such as 0.001 is not approximately zero, so it reads 0.00 rather than OFF.
        if (Mathf.Approximately(0, configuration.smoothingMaster))
        {
            smoothingValueText.text = "OFF";
        }
        else
        {
            smoothingValueText.text = configuration.smoothingMaster.ToString("F2");
        }
    }

    public void SetSmoothing(float val)
    {
        configuration.smoothingMaster = val;
        UpdateSmoothingText();
    }

    void UpdateView()
    {
        // These default labels are kept when the axis name ends in neither x nor y.
        string minLabelText = "Min";
        string maxLabelText = "Max";

        string positiveOnlyText = "Positive Only Absolute";
        string negativeOnlyText = "Negative Only Absolute";

        // The name comes from the first input provider, so the axis must have at least one
        // provider.
        string baseName = controlAxis.inputProviders[0].GetDisplayName();
        // The regex removes every character outside letters, digits and the class range from space
        // to '/'. That range also keeps punctuation such as '.', '(' and '-'.
        baseName = new Regex("[^a-zA-Z0-9 -/]").Replace(baseName, "");
        // Path.GetFileName returns the text after the last '/', so a name such as stick/x gives x.
        // A name with no '/' comes back whole.
        string end = Path.GetFileName(baseName);

        // The match is exact and case-sensitive, so X, or a name like left x with no slash, keeps
        // the Min/Max labels.
        if (end == "x")
        {
            if (configuration.controlType == StickMovementControlAxis_SerializedConfiguration.ControlType.RangedAbsolute ||
               configuration.controlType == StickMovementControlAxis_SerializedConfiguration.ControlType.Incremental)
            {
                minLabelText = "Left";
                maxLabelText = "Right";
            }
            else if(configuration.controlType == StickMovementControlAxis_SerializedConfiguration.ControlType.PositiveAbsolute)
            {
                // For the one-sided types the min end is the stick's center. For example, an x
                // axis set to PositiveAbsolute labels its range Center to Right.
                minLabelText = "Center";
                maxLabelText = "Right";
            }
            else if(configuration.controlType == StickMovementControlAxis_SerializedConfiguration.ControlType.NegativeAbsolute)
            {
                minLabelText = "Center";
                maxLabelText = "Left";
            }

            // On an x axis the one-sided option texts change whatever type is selected.
            negativeOnlyText = "Left Only Absolute";
            positiveOnlyText = "Right Only Absolute";
        }
        else if (end == "y")
        {
            if (configuration.controlType == StickMovementControlAxis_SerializedConfiguration.ControlType.RangedAbsolute ||
               configuration.controlType == StickMovementControlAxis_SerializedConfiguration.ControlType.Incremental)
            {
                minLabelText = "Down";
                maxLabelText = "Up";
            }
            else if(configuration.controlType == StickMovementControlAxis_SerializedConfiguration.ControlType.PositiveAbsolute)
            {
                minLabelText = "Center";
                maxLabelText = "Up";
            }
            else if(configuration.controlType == StickMovementControlAxis_SerializedConfiguration.ControlType.NegativeAbsolute)
            {
                minLabelText = "Center";
                maxLabelText = "Down";
            }

            negativeOnlyText = "Down Only Absolute";
            positiveOnlyText = "Up Only Absolute";
        }

        // The options are rebuilt on every call because two of their labels depend on the axis
        // name. Their order must match the indices used in DropdownValToControlType and
        // ControlTypeToDropdownVal: Absolute 0, custom range 1, Incremental 2, negative 3,
        // positive 4.
        List<TMP_Dropdown.OptionData> dataList = new();
        controlTypeDropdown.ClearOptions();
        dataList.Add(new TMP_Dropdown.OptionData("Absolute"));
        dataList.Add(new TMP_Dropdown.OptionData("Custom Range Absolute"));
        dataList.Add(new TMP_Dropdown.OptionData("Incremental"));
        dataList.Add(new TMP_Dropdown.OptionData(negativeOnlyText));
        dataList.Add(new TMP_Dropdown.OptionData(positiveOnlyText));
        controlTypeDropdown.AddOptions(dataList);
        // Replacing the options can change the selected index, so the current type is selected
        // again without raising the change event.
        controlTypeDropdown.SetValueWithoutNotify(ControlTypeToDropdownVal(configuration.controlType));

        // Each type shows only its own rows. Absolute shows just the inversion toggle, the
        // one-sided and ranged types show min and max, and Incremental shows min, max and speed.
        switch (configuration.controlType)
        {
            case StickMovementControlAxis_SerializedConfiguration.ControlType.Absolute:
                minMaxParent.SetActive(false);
                speedParent.SetActive(false);
                invertedParent.SetActive(true);
                // The toggle is loaded here rather than in Configure, so it is refreshed from the
                // configuration whenever the type switches to Absolute.
                invertedToggle.SetState(configuration.inverted, false);
                break;
            case StickMovementControlAxis_SerializedConfiguration.ControlType.NegativeAbsolute:
            case StickMovementControlAxis_SerializedConfiguration.ControlType.PositiveAbsolute:
            case StickMovementControlAxis_SerializedConfiguration.ControlType.RangedAbsolute:
                minMaxParent.SetActive(true);
                speedParent.SetActive(false);
                invertedParent.SetActive(false);
                minInputLabel.text = minLabelText;
                // Min and max are bound to minRange and maxRange through getter and setter
                // lambdas. The other callbacks return null or do nothing.
                minInput.Configure(() => configuration.minRange,
                                    (float val) => { configuration.minRange = val; },
                                    () => null,
                                    (ICommandState cs, float val) => { }, null);
                maxInputLabel.text = maxLabelText;
                maxInput.Configure(() => configuration.maxRange,
                                    (float val) => { configuration.maxRange = val; },
                                    () => null,
                                    (ICommandState cs, float val) => { }, null);
                break;
            case StickMovementControlAxis_SerializedConfiguration.ControlType.Incremental:
                minMaxParent.SetActive(true);
                invertedParent.SetActive(false);
                speedParent.SetActive(true);
                minInputLabel.text = minLabelText;
                minInput.Configure(() => configuration.minRange,
                                    (float val) => { configuration.minRange = val; },
                                    () => null,
                                    (ICommandState cs, float val) => { }, null);
                maxInputLabel.text = maxLabelText;
                maxInput.Configure(() => configuration.maxRange,
                                    (float val) => { configuration.maxRange = val; },
                                    () => null,
                                    (ICommandState cs, float val) => { }, null);
                // Speed is stored as incrementSpeedPercent and is shown only for Incremental.
                speedInput.Configure(() => configuration.incrementSpeedPercent,
                                    (float val) => { configuration.incrementSpeedPercent = val; },
                                    () => null,
                                    (ICommandState cs, float val) => { }, null);
                break;
            default:
                break;
        }
    }

    StickMovementControlAxis_SerializedConfiguration.ControlType DropdownValToControlType(int val)
    {
        switch (val)
        {
            // An index outside 0 to 4 falls into default, which shares the Absolute case, so for
            // example 7 becomes Absolute.
            default:
            case 0:
                return StickMovementControlAxis_SerializedConfiguration.ControlType.Absolute;
            case 1:
                return StickMovementControlAxis_SerializedConfiguration.ControlType.RangedAbsolute;
            case 2:
                return StickMovementControlAxis_SerializedConfiguration.ControlType.Incremental;
            case 3:
                return StickMovementControlAxis_SerializedConfiguration.ControlType.NegativeAbsolute;
            case 4:
                return StickMovementControlAxis_SerializedConfiguration.ControlType.PositiveAbsolute;
        }
    }

    int ControlTypeToDropdownVal(StickMovementControlAxis_SerializedConfiguration.ControlType controlType)
    {
        switch (controlType)
        {
            // Any type without its own case maps to index 0, the Absolute option.
            default:
            case StickMovementControlAxis_SerializedConfiguration.ControlType.Absolute:
                return 0;
            case StickMovementControlAxis_SerializedConfiguration.ControlType.RangedAbsolute:
                return 1;
            case StickMovementControlAxis_SerializedConfiguration.ControlType.Incremental:
                return 2;
            case StickMovementControlAxis_SerializedConfiguration.ControlType.NegativeAbsolute:
                return 3;
            case StickMovementControlAxis_SerializedConfiguration.ControlType.PositiveAbsolute:
                return 4;
        }
    }


}
