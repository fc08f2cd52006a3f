/*
 * Binds the shared audio-analysis settings of an audio control axis to sliders, dropdowns and
 * value labels, and sets up a preview gizmo and an equalizer gizmo. Configure must run first. It
 * fetches the configuration object and loads its values into the controls without raising their
 * change events. The public setters then write straight into that same object and refresh the
 * matching label, and SetNormalizedThresholdView only forwards to the equalizer gizmo.
 */
using DG.Tweening;
using Newtonsoft.Json;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class ControlMapConfiguration_SharedAudioSettings : MonoBehaviour
{
    [SerializeField]
    TMP_Dropdown channelsDropdown;
    [SerializeField]
    TMP_Dropdown sampleStrategyDropdown;

    [SerializeField]
    Slider gainSlider;
    [SerializeField]
    Slider smoothingSlider;
    [SerializeField]
    Slider filterSlider;

    [SerializeField]
    TextMeshProUGUI smoothingValueText;
    [SerializeField]
    TextMeshProUGUI filterValueText;
    [SerializeField]
    TextMeshProUGUI gainValueText;

    [SerializeField]
    ControlMapConfiguration_AudioPreviewGizmo previewGizmo;
    [SerializeField]
    ControlMapConfiguration_AudioEqualizerGizmo equalizerGizmo;

    ILiveControlMap controlMap;
    BotMediaEffector mediaEffector;
    AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration audioConfig;

    public void Configure(ILiveControlMap controlMap, BotMediaEffector mediaEffector)
    {
        this.controlMap = controlMap;
        this.mediaEffector = mediaEffector;

        // The live axis must implement IAudioControlAxis. Every setter below writes into the
        // object fetched here, so audioConfig stays null until Configure has run.
        audioConfig = (controlMap.liveControlAxis as IAudioControlAxis).GetSharedAudioSerializedConfig();

        // SetValueWithoutNotify loads the stored value without raising the slider's change event,
        // and the label is refreshed by hand right after.
        smoothingSlider.SetValueWithoutNotify(audioConfig.smoothingMaster);
        UpdateSmoothingText();

        filterSlider.SetValueWithoutNotify(audioConfig.filter);
        UpdateFilterText();

        gainSlider.SetValueWithoutNotify(audioConfig.gain);
        UpdateGainText();

        // The dropdown index is the enum's integer value, so the options in each dropdown must
        // follow the enum's declaration order.
        channelsDropdown.SetValueWithoutNotify((int)audioConfig.channels);
        sampleStrategyDropdown.SetValueWithoutNotify((int)audioConfig.samplingStrategy);

        // Binding 0 must be an audio input provider. When it uses the microphone, the preview
        // gizmo is hidden and never receives the media effector; otherwise it is configured with
        // it.
        if ((controlMap.GetInputProviderAtBindingIndex(0) as ControlMapInputProvider_Audio).useMicrophone)
        {
            previewGizmo.gameObject.SetActive(false);
        }
        else
        {
            previewGizmo.Configure(mediaEffector);
        }
        equalizerGizmo.Configure(controlMap);

    }

    private void UpdateSmoothingText()
    {
        // A value approximately equal to zero shows as OFF, and any other value shows with two
        // decimals. For example, 0.5 reads 0.50.
        if (Mathf.Approximately(0, audioConfig.smoothingMaster))
        {
            smoothingValueText.text = "OFF";
        }
        else
        {
            smoothingValueText.text = audioConfig.smoothingMaster.ToString("F2");
        }
    }

    private void UpdateFilterText()
    {
        if (Mathf.Approximately(0, audioConfig.filter))
        {
            filterValueText.text = "OFF";
        }
        else
        {
            filterValueText.text = audioConfig.filter.ToString("F2");
        }
    }



    private void UpdateGainText()
    {

        // Unlike smoothing and filter, gain has no OFF case, so 0 reads 0.00.
        gainValueText.text = audioConfig.gain.ToString("F2");
    }

    public void SetSmoothing(float val)
    {
        audioConfig.smoothingMaster = val;
        UpdateSmoothingText();
    }

    public void SetFilter(float val)
    {
        audioConfig.filter = val;
        UpdateFilterText();
    }

    public void SetGain(float val)
    {
        audioConfig.gain = val;
        UpdateGainText();
    }

    public void SetChannels(int val)
    {
        // This is the inverse of the cast in Configure: the dropdown index becomes the enum value
        // directly.
        audioConfig.channels = (AudioInputAnalyzer.AudioInputAnalysisConfig.Channels)val;
    }

    public void SetSamplingStrategy(int val)
    {
        audioConfig.samplingStrategy = (AudioInputAnalyzer.AudioInputAnalysisConfig.SamplingStrategy)val;
    }

    public void SetNormalizedThresholdView(float threshold, ControlMapConfiguration_AudioEqualizerGizmo.ThresholdState thresholdState)
    {
        equalizerGizmo.SetNormalizedThresholdView(threshold, thresholdState);
    }

}
