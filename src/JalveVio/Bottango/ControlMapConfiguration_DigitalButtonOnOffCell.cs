/*
 * Edits a digital on/off button axis. A two-entry dropdown picks Hold or Toggle, and an inverted
 * toggle is shown only for Hold. Configure must run first, because every handler writes into the
 * configuration it resolves.
 */
using TMPro;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using UnityEngine;

namespace JalveVio.Bottango
{
    public class ControlMapConfiguration_DigitalButtonOnOffCell : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown controlTypeDropdown;
        [SerializeField] private JalveVioToggle invertedToggle;
        [SerializeField] private GameObject invertedParent;

        private DigitalButtonOnOffControlAxis_SerializedConfiguration configuration;
        private DigitalButtonOnOffControlAxis controlAxis;

        public void Configure(ILiveControlMap controlMap)
        {
            controlAxis = controlMap.liveControlAxis as DigitalButtonOnOffControlAxis;

            configuration = controlAxis.configuration as DigitalButtonOnOffControlAxis_SerializedConfiguration;

            // Syncs the toggle and the dropdown with the stored values before UpdateView decides
            // whether the inverted panel shows. Any type other than Hold is displayed as index 1.
            invertedToggle.SetState(configuration.inverted, false);

            if (configuration.controlType == DigitalButtonOnOffControlAxis_SerializedConfiguration.ControlType.Hold)
            {
                controlTypeDropdown.SetValueWithoutNotify(0);
            }
            else
            {
                controlTypeDropdown.SetValueWithoutNotify(1);
            }
            UpdateView();
        }

        public void Inverted(bool inverted)
        {
            configuration.inverted = inverted;
        }

        /// <summary>
        /// Index 0 selects Hold; any other index, such as 1 or 2, selects Toggle. The view is
        /// refreshed right away so the inverted option hides or appears at once.
        /// </summary>
        public void SetControlType(int val)
        {
            if (val == 0)
            {
                configuration.controlType = DigitalButtonOnOffControlAxis_SerializedConfiguration.ControlType.Hold;
            }
            else
            {
                configuration.controlType = DigitalButtonOnOffControlAxis_SerializedConfiguration.ControlType.Toggle;
            }

            UpdateView();
        }

        public void UpdateView()
        {
            if(configuration.controlType == DigitalButtonOnOffControlAxis_SerializedConfiguration.ControlType.Hold)
            {
                invertedParent.SetActive(true);
            }
            else
            {
                invertedParent.SetActive(false);
            }
        }
    }
}
