/*
 * Draws a live eight-band audio equalizer with a combined level bar and an optional threshold
 * marker, and lets the user pick which bands count. Configure takes the audio input provider from
 * binding 0 and the shared audio configuration from the axis. It then gives each band subcell its
 * index and whether that index is in the enabled band list. Each frame, Update feeds the band
 * readings to the subcells and positions the combined bar. Subcells call back into ToggleBand,
 * which edits the shared band list in place. The threshold marker stays hidden until
 * SetNormalizedThresholdView is first called.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControlMapConfiguration_AudioEqualizerGizmo : MonoBehaviour
{
    /// <summary>
    /// Must hold at least eight subcells. Entry i displays band i of the provider's band data.
    /// </summary>
    [SerializeField] List<ControlMapConfiguration_AudioEqualizerGizmoBandSubcell> bands = null;
    [SerializeField] CanvasGroup finalBarImage = null;
    /// <summary>
    /// Height in anchored units that corresponds to a normalized level of 1. It is used for both
    /// the bar position and the threshold marker size.
    /// </summary>
    [SerializeField] float barYHeightMax = 0;

    [SerializeField] RectTransform thresholdVisualization = null;

    public enum ThresholdState { ActiveOnTop, ActiveOnBottom, LineOnly };

    ControlMapInputProvider_Audio inputProvider_Audio = null;
    AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration audioConfig = null;

    public void Configure(ILiveControlMap controlMap)
    {
        // Binding 0 is expected to be an audio provider, and the axis is expected to implement
        // IAudioControlAxis.
        inputProvider_Audio = controlMap.GetInputProviderAtBindingIndex(0) as ControlMapInputProvider_Audio;
        audioConfig = (controlMap.liveControlAxis as IAudioControlAxis).GetSharedAudioSerializedConfig();

        for (int i = 0; i < 8; i++)
        {
            bands[i].Configure(this, i, audioConfig.frequencyBands.Contains(i));
        }

        thresholdVisualization.gameObject.SetActive(false);
    }

    public void Update()
    {
        for (int i = 0; i < 8; i++)
        {
            // The shared smoothing setting is passed on, so every band smooths its value the same
            // way.
            bands[i].SetValue(inputProvider_Audio.ReadCurrentBandData()[i], audioConfig.smoothingMaster);
        }

        float finalBand = inputProvider_Audio.ReadCurrent();
        // Levels of 0.01 or less hide the bar instead of drawing it at the bottom. A level of 0.5
        // with barYHeightMax 200 places the bar at y = 100.
        if (finalBand > 0.01f)
        {
            finalBarImage.alpha = 1;
            (finalBarImage.transform as RectTransform).anchoredPosition = new Vector2(0, barYHeightMax * finalBand);
        }
        else
        {
            finalBarImage.alpha = 0;
        }
    }

    public void SetNormalizedThresholdView(float threshold, ThresholdState thresholdState)
    {
        thresholdVisualization.gameObject.SetActive(true);

        switch (thresholdState)
        {
            // An unlisted state changes no layout, but the marker is still made visible.
            default:
                break;
            // Anchored at the top, the marker grows downward over the region above the threshold.
            // With threshold 0.7 and max 200, its height is 60.
            case ThresholdState.ActiveOnTop:
                thresholdVisualization.anchorMin = new Vector2(0.5f, 1);
                thresholdVisualization.anchorMax = new Vector2(0.5f, 1);
                thresholdVisualization.pivot = new Vector2(0.5f, 1);
                thresholdVisualization.anchoredPosition = Vector2.zero;

                thresholdVisualization.sizeDelta = new Vector2(thresholdVisualization.sizeDelta.x,
                                                               (1 - threshold) * barYHeightMax);
                break;
            // Anchored at the bottom, the marker covers the region below the threshold. With
            // threshold 0.7 and max 200, its height is 140.
            case ThresholdState.ActiveOnBottom:
                thresholdVisualization.anchorMin = new Vector2(0.5f, 0);
                thresholdVisualization.anchorMax = new Vector2(0.5f, 0);
                thresholdVisualization.pivot = new Vector2(0.5f, 0);
                thresholdVisualization.anchoredPosition = Vector2.zero;

                thresholdVisualization.sizeDelta = new Vector2(thresholdVisualization.sizeDelta.x,
                                                               (threshold) * barYHeightMax);
                break;
            // A 5-unit line is placed at the threshold, measured down from the top. Threshold 0.7
            // with max 200 gives y = -60.
            case ThresholdState.LineOnly:
                thresholdVisualization.anchorMin = new Vector2(0.5f, 1);
                thresholdVisualization.anchorMax = new Vector2(0.5f, 1);
                thresholdVisualization.pivot = new Vector2(0.5f, 1);

                thresholdVisualization.sizeDelta = new Vector2(thresholdVisualization.sizeDelta.x,
                                                      5);
                thresholdVisualization.anchoredPosition = new Vector2(0, -1 * ((1 - threshold) * barYHeightMax));
                break;
        }
    }

    internal void ToggleBand(int band, bool enabled)
    {
        // Adding sorts the list and skips bands already present, so it stays ordered and free of
        // duplicates. Removing a band that is absent does nothing.
        if(enabled && !audioConfig.frequencyBands.Contains(band))
        {
            audioConfig.frequencyBands.Add(band);
            audioConfig.frequencyBands.Sort();
        }
        else if(!enabled && audioConfig.frequencyBands.Contains(band))
        {
            audioConfig.frequencyBands.Remove(band);
        }
    }
}
