/*
 * Lets a dropdown choose when a digital trigger button fires: on press, on release, or both.
 * Configure shows the stored choice, and SetControlType writes a new choice into the axis's
 * serialized configuration.
 */
using TMPro;
using UnityEngine;

namespace JalveVio.Bottango
{
    public class ControlMapConfiguration_DigitalButtonTriggerCell : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown controlTypeDropdown;

        private DigitalButtonTriggerControlAxis_SerializedConfiguration configuration;
        private DigitalButtonTriggerControlAxis controlAxis;

        public void Configure(ILiveControlMap controlMap)
        {
            controlAxis = controlMap.liveControlAxis as DigitalButtonTriggerControlAxis;

            configuration = controlAxis.configuration as DigitalButtonTriggerControlAxis_SerializedConfiguration;

            // Index order is 0 FireOnPress, 1 FireOnRelease, and 2 for anything else. It must
            // match SetControlType and the dropdown options.
            if(configuration.controlType == DigitalButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnPress)
            {
                controlTypeDropdown.SetValueWithoutNotify(0);
            }
            else if (configuration.controlType == DigitalButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnRelease)
            {
                controlTypeDropdown.SetValueWithoutNotify(1);
            }
            else
            {
                controlTypeDropdown.SetValueWithoutNotify(2);
            }
        }

        public void SetControlType(int val)
        {
            // Any index other than 0 or 1, such as 5, maps to FireOnBoth.
            if (val == 0)
            {
                configuration.controlType = DigitalButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnPress;
            }
            else if(val == 1)
            {
                configuration.controlType = DigitalButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnRelease;
            }
            else
            {
                configuration.controlType = DigitalButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnBoth;
            }
        }
    }
}
