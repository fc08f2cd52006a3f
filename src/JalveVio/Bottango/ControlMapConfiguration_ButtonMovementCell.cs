/*
 * Edits the settings of an analog-button movement axis, reading and writing the axis's serialized
 * configuration object directly. Configure must run first: it takes the axis from the control map
 * and shows the stored control type in the dropdown. It then calls UpdateView, which turns panels
 * on or off for that type and binds the float fields to configuration fields through getter and
 * setter lambdas. SetControlType, Invert and SetSmoothing write into the same configuration
 * object, and a control-type change is broadcast so other cells can react. The two-button modes
 * need a second input provider at binding index 1, which AddSecondButton asks ControlSchemeManager
 * to rebind.
 */
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango
{
    public class ControlMapConfiguration_ButtonMovementCell : MonoBehaviour
    {
        /// <summary>
        /// Kept so AddSecondButton can rebind a binding index on the same map.
        /// </summary>
        private ILiveControlMap controlMap;
        /// <summary>
        /// The live axis this cell edits; its inputProviders list decides whether the two-button
        /// modes can be configured.
        /// </summary>
        private AnalogButtonMovementControlAxis controlAxis;
        /// <summary>
        /// Obtained from the axis's configuration member by an as cast; every setter and
        /// input-field lambda in this class writes into this object.
        /// </summary>
        private AnalogButtonMovementControlAxis_SerializedConfiguration configuration;

        [SerializeField] private TMP_Dropdown controlTypeDropdown;
        [SerializeField] private GameObject minMaxParent;
        [SerializeField] private TextMeshProUGUI minInputLabel;
        [SerializeField] private StudioFloatInputField minInput;
        [SerializeField] private TextMeshProUGUI maxInputLabel;
        [SerializeField] private StudioFloatInputField maxInput;
        [SerializeField] private StudioFloatInputField speedInput;
        [SerializeField] private GameObject speedParent;
        [SerializeField] private GameObject invertedParent;
        [SerializeField] private GameObject neutralParent;
        [SerializeField] private StudioFloatInputField neutralInput;
        /// <summary>
        /// Shown instead of the value panels when a two-button mode is chosen but the second input
        /// provider is not connected.
        /// </summary>
        [SerializeField] private GameObject missingInputActionWarning;

        [SerializeField] private JalveVioToggle invertedToggle;
        [SerializeField] private Slider smoothingSlider;
        [SerializeField] private TextMeshProUGUI smoothingValueText;

        /// <summary>
        /// Precondition: the map's live axis must be an AnalogButtonMovementControlAxis whose
        /// configuration is an AnalogButtonMovementControlAxis_SerializedConfiguration. Otherwise
        /// an as cast yields null and the next member access throws a NullReferenceException.
        /// </summary>
        public void Configure(ILiveControlMap controlMap)
        {
            this.controlMap = controlMap;

            controlAxis = controlMap.liveControlAxis as AnalogButtonMovementControlAxis;

            configuration = controlAxis.configuration as AnalogButtonMovementControlAxis_SerializedConfiguration;

            // SetValueWithoutNotify displays the stored type without invoking the dropdown's
            // value-changed listeners. It runs before UpdateView so the dropdown and the panels
            // reflect the same type.
            controlTypeDropdown.SetValueWithoutNotify(ControlTypeToDropdownVal(configuration.controlType));
            UpdateView();
            // The slider is synced the same way, so showing the stored value does not invoke its
            // listeners.
            smoothingSlider.SetValueWithoutNotify(configuration.smoothingMaster);
            UpdateSmoothingText();
        }

        /// <summary>
        /// Takes a dropdown index from 0 to 3, stores the matching type and rebuilds the view. Only
        /// then does it send the event, so responders see the new type already stored;
        /// ControlMapConfiguration_PartAndMappingCell rebuilds its binding list on this event.
        /// </summary>
        public void SetControlType(int value)
        {
            configuration.controlType = DropdownValToControlType(value);
            UpdateView();
            EventsManager.Instance.SendEvent(new UIEvent_ControlMapAxisControlTypeChanged(controlAxis));
        }

        /// <summary>
        /// Only stores the flag; the toggle already displays it, so the view needs no refresh.
        /// </summary>
        public void Invert(bool inverted)
        {
            configuration.inverted = inverted;
        }

        /// <summary>
        /// Smoothing at or near zero, as judged by Mathf.Approximately, shows "OFF". Any other
        /// value shows two decimals, so 0.5 becomes "0.50" and 1.234 becomes "1.23".
        /// </summary>
        private void UpdateSmoothingText()
        {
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

        /// <summary>
        /// Each case sets the visibility of all five panels explicitly, so no panel from the
        /// previous type stays visible. The float fields are rebound on each call through getter
        /// and setter lambdas, so edits go straight to the configuration.
        /// </summary>
        private void UpdateView()
        {
            switch (configuration.controlType)
            {
                case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.Absolute:
                    minMaxParent.SetActive(false);
                    invertedParent.SetActive(true);
                    neutralParent.SetActive(false);
                    missingInputActionWarning.SetActive(false);
                    speedParent.SetActive(false);
                    // Syncs the toggle with the stored flag, since the inverted panel appears only
                    // in this mode.
                    invertedToggle.SetState(configuration.inverted, false);
                    break;
                case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.RangedAbsolute:
                    minMaxParent.SetActive(true);
                    invertedParent.SetActive(false);
                    neutralParent.SetActive(false);
                    missingInputActionWarning.SetActive(false);
                    speedParent.SetActive(false);

                    // Min and max use one pair of fields across all modes; only the labels change,
                    // here to Up and Down.
                    minInput.Configure(() => configuration.minRange,
                                       val => configuration.minRange = val,
                                       () => null, (cs, val) => { }, null);

                    maxInput.Configure(() => configuration.maxRange,
                                       val => configuration.maxRange = val,
                                       () => null, (cs, val) => { }, null);

                    minInputLabel.text = "Up:";
                    maxInputLabel.text = "Down:";

                    break;
                case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButton:
                    speedParent.SetActive(false);
                    // Index 1 is the second button's provider. If it is not connected, only the
                    // warning is shown and the method returns before binding any inputs or setting
                    // labels.
                    if(!controlAxis.inputProviders[1].Connected())
                    {
                        minMaxParent.SetActive(false);
                        invertedParent.SetActive(false);
                        neutralParent.SetActive(false);
                        missingInputActionWarning.SetActive(true);


                        return;
                    }
                    else
                    {
                        minMaxParent.SetActive(true);
                        invertedParent.SetActive(false);
                        // Two analog buttons also expose a neutral value, stored in
                        // neutralTwoButton.
                        neutralParent.SetActive(true);
                        missingInputActionWarning.SetActive(false);

                    }

                    minInput.Configure(() => configuration.minRange,
                                       val => configuration.minRange = val,
                                       () => null, (cs, val) => { }, null);

                    maxInput.Configure(() => configuration.maxRange,
                                       val => configuration.maxRange = val,
                                       () => null, (cs, val) => { }, null);


                    neutralInput.Configure(() => configuration.neutralTwoButton,
                                           val => configuration.neutralTwoButton = val,
                                           () => null, (cs, val) => { }, null);
                    // Same min and max fields as the ranged mode, relabeled per button.
                    minInputLabel.text = "Btn 1:";
                    maxInputLabel.text = "Btn 2:";

                    break;
                case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButtonIncremental:
                    // The incremental mode swaps the neutral value for a speed value, so neutral
                    // is hidden in both branches.
                    neutralParent.SetActive(false);
                    if (!controlAxis.inputProviders[1].Connected())
                    {
                        minMaxParent.SetActive(false);
                        invertedParent.SetActive(false);
                        missingInputActionWarning.SetActive(true);
                        speedParent.SetActive(false);
                        return;
                    }
                    else
                    {
                        minMaxParent.SetActive(true);
                        invertedParent.SetActive(false);
                        missingInputActionWarning.SetActive(false);
                        speedParent.SetActive(true);
                    }

                    minInput.Configure(() => configuration.minRange,
                                       val => configuration.minRange = val,
                                       () => null, (cs, val) => { }, null);

                    maxInput.Configure(() => configuration.maxRange,
                                       val => configuration.maxRange = val,
                                       () => null, (cs, val) => { }, null);

                    speedInput.Configure(() => configuration.speed,
                                         val => configuration.speed = val,
                                         () => null, (cs, val) => { }, null);
                    minInputLabel.text = "Btn 1:";
                    maxInputLabel.text = "Btn 2:";

                    break;
            }
        }

        /// <summary>
        /// The order must match the dropdown options: 0 Absolute, 1 RangedAbsolute, 2
        /// TwoAnalogButton, 3 TwoAnalogButtonIncremental. Any other index, such as 4 or -1, falls
        /// back to Absolute.
        /// </summary>
        private AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType DropdownValToControlType(int val)
        {
            switch (val)
            {
                case 0: return AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.Absolute;
                case 1: return AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.RangedAbsolute;
                case 2: return AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButton;
                case 3: return AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButtonIncremental;
            }
            return AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.Absolute;
        }

        /// <summary>
        /// The inverse of DropdownValToControlType; a type not listed here is shown as index 0.
        /// </summary>
        private int ControlTypeToDropdownVal(AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType controlType)
        {
            switch (controlType)
            {
                case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.Absolute: return 0;
                case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.RangedAbsolute: return 1;
                case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButton: return 2;
                case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButtonIncremental: return 3;
            }
            return 0;
        }

        /// <summary>
        /// Rebinds binding index 1 of this map, the second input whose connection gates the
        /// two-button modes.
        /// </summary>
        public void AddSecondButton()
        {
            ControlSchemeManager.Instance.RebindInputOnMapAndBindingIndex(controlMap, 1);
        }
    }
}
