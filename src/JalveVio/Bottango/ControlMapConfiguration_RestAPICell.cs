/*
 * Configures a control map input driven through a REST API. A text field edits the identifier of
 * the map's first input provider, and a smoothing slider is offered for movement maps. Configure
 * resolves the serialized configuration from the live axis, or from the map's cache when there is
 * no live axis.
 */
using TMPro;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango
{
    public class ControlMapConfiguration_RestAPICell : MonoBehaviour
    {
        [SerializeField] private StudioStringInputField identifierInputField;

        [SerializeField] private GameObject smoothingParent;
        [SerializeField] private Slider smoothingSlider;
        [SerializeField] private TextMeshProUGUI smoothingValueText;

        ExternalAPIControlAxis_SerializedConfiguration configuration;
        private ILiveControlMap controlMap;

        public void Configure(ILiveControlMap controlMap)
        {
            this.controlMap = controlMap;
            if (controlMap.liveControlAxis == null)
            {
                configuration = controlMap.GetCachedControlAxisSerializedConfiguration() as ExternalAPIControlAxis_SerializedConfiguration;
            }
            else
            {
                configuration = controlMap.liveControlAxis.GetSerializedConfiguration() as ExternalAPIControlAxis_SerializedConfiguration;
            }

            // The provider is looked up again on every read and write rather than held, so the
            // field follows whichever provider sits at binding index 0. That provider must be a
            // ControlMapInputProvider_RestAPI.
            identifierInputField.Configure(() => (controlMap.GetInputProviderAtBindingIndex(0) as ControlMapInputProvider_RestAPI).inputIdentifier,
                                           val => (controlMap.GetInputProviderAtBindingIndex(0) as ControlMapInputProvider_RestAPI).inputIdentifier = val,
                                           () => null, (cs, val) => { }, null);

            // Smoothing is shown only for movement maps whose configuration cast succeeded;
            // otherwise it stays hidden. SetSmoothing and UpdateSmoothingText both rely on
            // configuration being non-null.
            if (controlMap is ControlMap_Movement && configuration != null)
            {
                smoothingParent.SetActive(true);
                smoothingSlider.SetValueWithoutNotify(configuration.smoothingMaster);
                UpdateSmoothingText();
            }
            else
            {
                smoothingParent.SetActive(false);
            }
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
