/*
 * Drives the four Images of a target pose marker with DOTween: the target ring and centre take the
 * pose colour, and the selection images fade in and out. startingColor is the colour that
 * indication effects return to. indicationTween holds the last indication tween, so that
 * ClearIndicatable can stop it before restoring the colour.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TargetPoseViewModel : MonoBehaviour
{
    [SerializeField] Image targetImage;
    [SerializeField] Image targetCenter;
    [SerializeField] Image selectedCenter;
    [SerializeField] Image selectedImage;

    Color startingColor;

    Tweener indicationTween;

    TargetPose targetPose;

    public void Configure(TargetPose targetPose)
    {
        this.targetPose = targetPose;

        startingColor = targetPose.Color;
        targetImage.color = targetPose.Color;
        // The centre keeps the pose's RGB but starts fully transparent. SetSelected fades it in.
        targetCenter.color = new Color(targetPose.Color.r, targetPose.Color.g, targetPose.Color.b, 0);

        // The selection images keep their own RGB and are made transparent, so the marker starts
        // unselected.
        selectedCenter.color = new Color(selectedCenter.color.r, selectedCenter.color.g, selectedCenter.color.b, 0);
        selectedImage.color = new Color(selectedImage.color.r, selectedImage.color.g, selectedImage.color.b, 0);

        UpdateSize();
    }

    public void UpdateStartingColor(Color partColor)
    {
        this.startingColor = partColor;

        targetImage.color = partColor;
        targetCenter.color = partColor;
    }

    public void SetSelected()
    {
        // Fading changes only alpha, over 0.25 seconds, so each image keeps the colour it already
        // has.
        selectedCenter.DOFade(1, 0.25f).SetEase(Ease.OutQuad);
        selectedImage.DOFade(1, 0.25f).SetEase(Ease.OutQuad);
        targetCenter.DOFade(1, 0.25f).SetEase(Ease.OutQuad);
    }

    public void SetUnselected()
    {
        selectedCenter.DOFade(0, 0.25f).SetEase(Ease.OutQuad);
        selectedImage.DOFade(0, 0.25f).SetEase(Ease.OutQuad);
        targetCenter.DOFade(0, 0.25f).SetEase(Ease.OutQuad);
    }

    #region indicators
    public void SetValidIndicatable()
    {
        Color newColor = Color.white;
        // With loops set to -1 and Yoyo, the ring pulses to white and back until ClearIndicatable
        // kills the tween.
        indicationTween = targetImage.DOColor(newColor, 0.75f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
    }

    public void SetInvalidIndicatable()
    {
        // The colour is moved 75% toward yellow and made mostly transparent. For example, a red
        // starting colour (1, 0, 0) becomes (1, 0.75, 0) with alpha 0.35. This tween does not
        // loop.
        Color newColor = Color.Lerp(startingColor, new Color(1, 1, 0, 1), 0.75f);
        newColor.a = 0.35f;
        indicationTween = targetImage.DOColor(newColor, 0.725f).SetEase(Ease.InOutQuad);
    }

    public void ClearIndicatable(bool isIndicated)
    {
        indicationTween.Kill();
        if(isIndicated)
        {
            targetImage.color = startingColor;
            // Four Yoyo loops of 0.1 seconds flash white twice from the starting colour. After
            // that, a 0.25-second tween settles back on the starting colour.
            targetImage.DOColor(Color.white, 0.1f).SetEase(Ease.InOutQuad).SetLoops(4, LoopType.Yoyo).OnComplete(delegate
            {
                targetImage.DOColor(startingColor, 0.25f);
            });
        }
        else
        {
            targetImage.DOColor(startingColor, 0.25f);
        }

    }
    #endregion

    /// <summary>
    /// Each unit of Size.x gives 50 UI units per side, which matches the box collider that
    /// TargetPoseView sizes.
    /// </summary>
    public void UpdateSize()
    {
        (base.transform as RectTransform).sizeDelta = new Vector2(50f * targetPose.Size.x, 50f * targetPose.Size.x);
    }
}
