/*
 * Binds a settings cell's widgets to the serialized configuration of an on/off axis driven by an
 * analog button. Configure casts the live axis and its configuration, then loads the inverted
 * flag, control type, threshold and smoothing into the widgets without firing their change
 * callbacks. The public setters write user edits straight back into that cached configuration
 * object. UpdateView shows the inverted option only in Hold mode. Configure must run before any
 * setter, because each of them dereferences the cached configuration.
 */
using UnityEngine;
using TMPro;
using JalveVio.Core.UI;

public class ControlMapConfiguration_AnalogButtonOnOffCell : MonoBehaviour
{
    [SerializeField] TMP_Dropdown controlTypeDropdown = null;
    [SerializeField] JalveVioToggle invertedToggle = null;
    [SerializeField] StudioFloatInputField thresholdInput = null;
    [SerializeField] GameObject invertedParent = null;
    [SerializeField] UnityEngine.UI.Slider smoothingSlider = null;
    [SerializeField] TextMeshProUGUI smoothingValueText = null;

    AnalogButtonOnOffControlAxis_SerializedConfiguration configuration = null;
    AnalogButtonOnOffControlAxis controlAxis = null;

    public void Configure(ILiveControlMap controlMap)
    {
        // The as-casts yield null if the map holds a different axis type, so Configure expects an
        // AnalogButtonOnOffControlAxis here.
        controlAxis = controlMap.liveControlAxis as AnalogButtonOnOffControlAxis;
        configuration = controlAxis.configuration as AnalogButtonOnOffControlAxis_SerializedConfiguration;
        invertedToggle.SetState(configuration.inverted, updateGroup: false);

        // Dropdown index 0 stands for Hold, and every other control type shows as index 1.
        // SetControlType maps indices back with the same convention. SetValueWithoutNotify keeps
        // SetControlType from running during setup.
        if (configuration.controlType == AnalogButtonOnOffControlAxis_SerializedConfiguration.ControlType.Hold)
        {
            controlTypeDropdown.SetValueWithoutNotify(0);
        }
        else
        {
            controlTypeDropdown.SetValueWithoutNotify(1);
        }

        // The threshold field reads and writes configuration.threshold through these closures. The
        // last two delegates return null and do nothing.
        thresholdInput.Configure(() => configuration.threshold,
                                 val => configuration.threshold = val,
                                    () => null,
                                    (commandState, val) => { });
        // Sets the inverted row's visibility to match the control type that was just loaded.
        UpdateView();

        smoothingSlider.SetValueWithoutNotify(configuration.smoothingMaster);
        UpdateSmoothingText();
    }

    public void Inverted(bool inverted)
    {
        configuration.inverted = inverted;
    }

    void UpdateSmoothingText()
    {
        // Approximately treats values such as 0.000001 as zero and shows OFF. Any other value is
        // shown with two decimals, so 0.456 displays as "0.46".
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

    public void SetControlType(int val)
    {
        // Index 0 becomes Hold. Any other value, including 2 or -1, becomes Toggle.
        if (val == 0)
        {
            configuration.controlType = AnalogButtonOnOffControlAxis_SerializedConfiguration.ControlType.Hold;
        }
        else
        {
            configuration.controlType = AnalogButtonOnOffControlAxis_SerializedConfiguration.ControlType.Toggle;
        }
        UpdateView();
    }

    public void UpdateView()
    {
        // The inverted option is shown only for Hold, so switching to Toggle hides it.
        if(configuration.controlType == AnalogButtonOnOffControlAxis_SerializedConfiguration.ControlType.Hold)
        {
            invertedParent.SetActive(true);
        }
        else
        {
            invertedParent.SetActive(false);
        }
    }
}
