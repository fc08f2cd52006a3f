/*
 * Shows one equalizer band as a vertically scaled, color-graded bar, and lets the user enable or
 * disable that band. Configure must run first. It stores the band index and the parent gizmo, and
 * creates the smoother that SetValue uses every frame.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using JalveVio.Core.UI;

public class ControlMapConfiguration_AudioEqualizerGizmoBandSubcell : MonoBehaviour
{
    [SerializeField] Color minColor;
    [SerializeField] Color maxColor;
    [SerializeField] float disabledAlpha;
    [SerializeField] Image image = null;
    [SerializeField] CanvasGroup canvasGroup = null;
    [SerializeField] JalveVioToggle enabledToggle = null;

    int band;
    ControlMapConfiguration_AudioEqualizerGizmo equalizer = null;
    InputSmoother smoother = null;

    public void Configure(ControlMapConfiguration_AudioEqualizerGizmo equalizer, int band, bool startOn)
    {
        this.band = band;
        this.equalizer = equalizer;
        // A disabled band starts dimmed to disabledAlpha. The toggle is set without updating its
        // group.
        canvasGroup.alpha = startOn ? 1 : disabledAlpha;
        enabledToggle.SetState(startOn, updateGroup: false);
        // Each Configure replaces the smoother, so smoothing starts over for the new binding.
        smoother = new InputSmoother();
    }

    public void SetValue(float value, float smoothing)
    {
        // Smoothed with the audio provider's ramp constants and clamped to an output range of 0 to
        // 1.
        value = smoother.Update(value, smoothing, ControlMapInputProvider_Audio.rampChangeRate, ControlMapInputProvider_Audio.rampRangeMin, ControlMapInputProvider_Audio.rampRangeMax, new Vector2(0,1));

        // The floor of 0.01 keeps the bar from collapsing to zero height. Color uses the clamped
        // value, so 0.5 gives the color halfway between minColor and maxColor.
        if (value <= .01f)
        {
            value = .01f;
        }

        image.transform.localScale = new Vector3(1, value, 1);
        image.color = Color.Lerp(minColor, maxColor, value);
    }

    public void ToggleBandEnabled(bool enabled)
    {
        // The shared band list is updated first. The fade then animates the cell over 0.3 seconds.
        equalizer.ToggleBand(band, enabled);

        canvasGroup.DOFade(enabled ? 1 : disabledAlpha, .3f).SetEase(Ease.OutQuad);
    }
}
