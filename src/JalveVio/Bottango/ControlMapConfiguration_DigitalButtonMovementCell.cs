/*
 * Edits the settings of a digital-button movement axis. A dropdown picks one of three control
 * types, and UpdateView shows the matching panels and binds the float fields to the axis's
 * serialized configuration through getter and setter lambdas. Configure must run first to fetch
 * the axis and configuration from the control map. SetControlType stores the new type, refreshes
 * the view and broadcasts the change. The two-button types need a second input provider at index
 * 1, and AddSecondButton asks ControlSchemeManager to rebind that binding.
 */
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using UnityEngine;
using static JalveVio.Bottango.DigitalButtomMovementControlAxis_SerializedConfiguration;

namespace JalveVio.Bottango
{
    public class ControlMapConfiguration_DigitalButtonMovementCell : MonoBehaviour
    {
        private DigitalButtonMovementControlAxis controlAxis;
        private ILiveControlMap controlMap;
        /// <summary>
        /// Every field setter and SetControlType write into this object.
        /// </summary>
        DigitalButtomMovementControlAxis_SerializedConfiguration configuration;

        [SerializeField] private TMP_Dropdown controlTypeDropdown;
        [SerializeField] private GameObject minMaxParent;
        [SerializeField] private TextMeshProUGUI minInputLabel;
        [SerializeField] private StudioFloatInputField minInput;
        [SerializeField] private TextMeshProUGUI maxInputLabel;
        [SerializeField] private StudioFloatInputField maxInput;
        [SerializeField] private GameObject neutralParent;
        [SerializeField] private StudioFloatInputField neutralInput;
        [SerializeField] private GameObject speedParent;
        [SerializeField] private StudioFloatInputField speedInput;

        /// <summary>
        /// Replaces all value panels when a two-button type is chosen but the second input provider
        /// is not connected.
        /// </summary>
        [SerializeField] private GameObject missingInputActionWarning;

        /// <summary>
        /// Precondition: the live axis must be a DigitalButtonMovementControlAxis, or the as cast
        /// yields null and the next line throws. The dropdown is set without notifying its
        /// listeners before UpdateView runs.
        /// </summary>
        public void Configure(ILiveControlMap controlMap)
        {
            this.controlMap = controlMap;

            controlAxis = controlMap.liveControlAxis as DigitalButtonMovementControlAxis;

            configuration = controlAxis.configuration as DigitalButtomMovementControlAxis_SerializedConfiguration;

            controlTypeDropdown.SetValueWithoutNotify(ControlTypeToDropdownVal(configuration.controlType));
            UpdateView();

        }

        /// <summary>
        /// Broadcasts only after storing the type and redrawing, so responders such as
        /// ControlMapConfiguration_PartAndMappingCell see the new type already set.
        /// </summary>
        public void SetControlType(int value)
        {
            configuration.controlType = DropdownValToControlType(value);
            UpdateView();
            EventsManager.Instance.SendEvent(new UIEvent_ControlMapAxisControlTypeChanged(controlAxis));
        }

        /// <summary>
        /// Each branch sets the visibility of all four panels explicitly, so no panel from a
        /// previous type stays visible.
        /// </summary>
        private void UpdateView()
        {
            switch (configuration.controlType)
            {
                // A single button needs no connection check. It uses min and max, labeled Up and
                // Down, plus a speed, and offers no neutral value.
                case ControlType.SingleButtonReturnToNeutral:
                    minMaxParent.SetActive(true);
                    neutralParent.SetActive(false);
                    speedParent.SetActive(true);
                    missingInputActionWarning.SetActive(false);

                    minInputLabel.text = "Up:";
                    maxInputLabel.text = "Down:";

                    minInput.Configure(() => configuration.min,
                                                       val => configuration.min = val,
                                                       () => null, (cs, val) => { }, null);

                    maxInput.Configure(() => configuration.max,
                                                       val => configuration.max = val,
                                                       () => null, (cs, val) => { }, null);

                    speedInput.Configure(() => configuration.speed,
                                                         val => configuration.speed = val,
                                                         () => null, (cs, val) => { }, null);

                    break;
                case ControlType.TwoButtonReturnToNeutral:
                    // Index 1 is the second button's input. If it is not connected, only the
                    // warning shows and the method returns before any labels or fields are bound.
                    if (!controlAxis.inputProviders[1].Connected())
                    {
                        minMaxParent.SetActive(false);
                        neutralParent.SetActive(false);
                        speedParent.SetActive(false);
                        
                        missingInputActionWarning.SetActive(true);
                        return;
                    }
                    else
                    {
                        minMaxParent.SetActive(true);
                        neutralParent.SetActive(true);
                        speedParent.SetActive(true);
                        missingInputActionWarning.SetActive(false);
                    }

                    minInputLabel.text = "Btn 1:";
                    maxInputLabel.text = "Btn 2:";

                    minInput.Configure(() => configuration.min,
                                       val => configuration.min = val,
                                       () => null, (cs, val) => { }, null);

                    maxInput.Configure(() => configuration.max,
                                       val => configuration.max = val,
                                       () => null, (cs, val) => { }, null);

                    // A neutral value is offered only in this mode.
                    neutralInput.Configure(() => configuration.neutral,
                                           val => configuration.neutral = val,
                                           () => null, (cs, val) => { }, null);

                    speedInput.Configure(() => configuration.speed,
                                         val => configuration.speed = val,
                                         () => null, (cs, val) => { }, null);

                    break;
                // Same as the return-to-neutral mode, but without a neutral value.
                case ControlType.TwoButtonIncremental:
                    if (!controlAxis.inputProviders[1].Connected())
                    {
                        minMaxParent.SetActive(false);
                        neutralParent.SetActive(false);
                        speedParent.SetActive(false);
                        missingInputActionWarning.SetActive(true);
                        return;
                    }
                    else
                    {
                        minMaxParent.SetActive(true);
                        neutralParent.SetActive(false);
                        speedParent.SetActive(true);
                        missingInputActionWarning.SetActive(false);
                    }

                    minInputLabel.text = "Btn 1:";
                    maxInputLabel.text = "Btn 2:";

                    minInput.Configure(() => configuration.min,
                                       val => configuration.min = val,
                                       () => null, (cs, val) => { }, null);

                    maxInput.Configure(() => configuration.max,
                                       val => configuration.max = val,
                                       () => null, (cs, val) => { }, null);

                    speedInput.Configure(() => configuration.speed,
                                         val => configuration.speed = val,
                                         () => null, (cs, val) => { }, null);
                    break;
            }
        }

        /// <summary>
        /// The order must match the dropdown: 0 single button, 1 two-button return to neutral, 2
        /// two-button incremental. Any other index, such as 3, falls back to
        /// SingleButtonReturnToNeutral.
        /// </summary>
        private ControlType DropdownValToControlType(int val)
        {
            switch (val)
            {
                case 0: return ControlType.SingleButtonReturnToNeutral;
                case 1: return ControlType.TwoButtonReturnToNeutral;
                case 2: return ControlType.TwoButtonIncremental;
            }
            return ControlType.SingleButtonReturnToNeutral;
        }

        /// <summary>
        /// The inverse mapping; an unlisted type is shown as 0.
        /// </summary>
        private int ControlTypeToDropdownVal(ControlType controlType)
        {
            switch (controlType)
            {
                case ControlType.SingleButtonReturnToNeutral: return 0;
                case ControlType.TwoButtonReturnToNeutral: return 1;
                case ControlType.TwoButtonIncremental: return 2;
            }
            return 0;
        }

        /// <summary>
        /// Rebinds binding index 1 of this map, the input that the two-button cases check.
        /// </summary>
        public void AddSecondButton()
        {
            ControlSchemeManager.Instance.RebindInputOnMapAndBindingIndex(controlMap, 1);
        }

    }
}
