/*
 * Shows and edits the smoothing value of a closed-loop effector movement axis with a slider and a
 * text label. Configure must run before SetSmoothing, because it resolves the configuration object
 * both methods use.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango
{
    public class ControlMapConfiguration_ClosedLoopMovementCell : MonoBehaviour
    {
        [SerializeField] private Slider smoothingSlider;
        [SerializeField] private TextMeshProUGUI smoothingValueText;

        ClosedLoopEffectorMovementControlAxis_SerializedConfiguration configuration;
        private ILiveControlMap controlMap;

        public void Configure(ILiveControlMap controlMap)
        {
            this.controlMap = controlMap;
            // When the map has no live axis, the map's cached serialized configuration is used
            // instead. Either way, the result must cast to
            // ClosedLoopEffectorMovementControlAxis_SerializedConfiguration, or the slider line
            // throws.
            if(controlMap.liveControlAxis == null)
            {
                configuration = controlMap.GetCachedControlAxisSerializedConfiguration() as ClosedLoopEffectorMovementControlAxis_SerializedConfiguration;
            }
            else
            {
                configuration = controlMap.liveControlAxis.GetSerializedConfiguration() as ClosedLoopEffectorMovementControlAxis_SerializedConfiguration;
            }

            smoothingSlider.SetValueWithoutNotify(configuration.smoothingMaster);
            UpdateSmoothingText();

        }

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

    }
}
