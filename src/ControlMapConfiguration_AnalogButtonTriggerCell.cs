/*
 * Binds a settings cell to the configuration of a trigger axis driven by an analog button.
 * Configure loads the control type, threshold and smoothing into the widgets without firing their
 * callbacks. The public setters then write edits back into the cached configuration object. Unlike
 * the on/off cell, it has no inverted option and no view to refresh when the control type changes.
 */
using UnityEngine;
using TMPro;
using JalveVio.Core.UI;

public class ControlMapConfiguration_AnalogButtonTriggerCell : MonoBehaviour
{
    [SerializeField] TMP_Dropdown controlTypeDropdown = null;
    [SerializeField] StudioFloatInputField thresholdInput = null;
    [SerializeField] UnityEngine.UI.Slider smoothingSlider = null;
    [SerializeField] TextMeshProUGUI smoothingValueText = null;

    AnalogButtonTriggerControlAxis_SerializedConfiguration configuration = null;
    AnalogButtonTriggerControlAxis controlAxis = null;

    public void Configure(ILiveControlMap controlMap)
    {
        // The as-casts yield null for any other axis type, so the map must hold an
        // AnalogButtonTriggerControlAxis.
        controlAxis = controlMap.liveControlAxis as AnalogButtonTriggerControlAxis;
        configuration = controlAxis.configuration as AnalogButtonTriggerControlAxis_SerializedConfiguration;

        // Dropdown order is FireOnPress = 0, FireOnRelease = 1, and anything else = 2.
        // SetControlType reverses this mapping, so reordering the dropdown options means changing
        // both places.
        if(configuration.controlType == AnalogButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnPress)
        {
            controlTypeDropdown.SetValueWithoutNotify(0);
        }
        else if (configuration.controlType == AnalogButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnRelease)
        {
            controlTypeDropdown.SetValueWithoutNotify(1);
        }
        else
        {
            controlTypeDropdown.SetValueWithoutNotify(2);
        }

        // The threshold field edits configuration.threshold directly through these closures. The
        // other two delegates are empty.
        thresholdInput.Configure(() => configuration.threshold,
                                 val => configuration.threshold = val,
                                    () => null,
                                    (commandState, val) => { });

        // The slider is set silently, so SetSmoothing does not run. The label is then refreshed by
        // hand.
        smoothingSlider.SetValueWithoutNotify(configuration.smoothingMaster);
        UpdateSmoothingText();
    }

    public void SetControlType(int val)
    {
        if (val == 0)
        {
            configuration.controlType = AnalogButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnPress;
        }
        else if (val == 1)
        {
            configuration.controlType = AnalogButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnRelease;
        }
        else
        {
            configuration.controlType = AnalogButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnBoth;
        }
    }

    void UpdateSmoothingText()
    {
        // A smoothing value near zero reads OFF. Otherwise it shows two decimals, so 0.3 displays
        // as "0.30".
        if (Mathf.Approximately(0, configuration.smoothingMaster))
        {
            smoothingValueText.text = "OFF";
        }
        else
        {
            smoothingValueText.text = configuration.smoothingMaster.ToString("F2");
        }
    }

    /// <summary>
    /// Stores the slider value and updates the label to match.
    /// </summary>
    public void SetSmoothing(float val)
    {
        configuration.smoothingMaster = val;
        UpdateSmoothingText();
    }
}
