/*
 * Draws the colour span from one keyframe to the next as a gradient strip. SetView places and
 * sizes the strip along x, converts both keyframes' frames to milliseconds at the selected clip's
 * FPS, and reads the colour driver targets at those times from the first track's parent
 * dimensional track. It then writes the two colours into the gradient's vertices. The object hides
 * itself when there is no next frame or no track.
 */
using UnityEngine;
using JalveVio.Bottango.Articulation;

public class ColorKeyframeAccessoryObject : MonoBehaviour, IConsolidatedTrackKeyframesImageBuilderAccessoryObject
{
    [SerializeField] private UnityEngine.UI.Extensions.Gradient gradient;
    private RectTransform rt;

    /// <summary>
    /// Removes the whole GameObject; the accessory pool calls this when it trims surplus
    /// accessories.
    /// </summary>
    public void Destroy()
    {
        Destroy(gameObject);
    }

    public void SetView(IFrameContainer kf, IFrameContainer nextFrame, float xPos, float distanceInContainerBetweenFrames, IConsolodatedTrackKeyframesViewDataProvider dataProvider)
    {
        // The last keyframe has no following keyframe to blend toward, so its strip is hidden
        // rather than drawn.
        if(nextFrame == null)
        {
            gameObject.SetActive(false);
            return;
        }
        if(!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        if(rt == null)
        {
            rt = transform as RectTransform;
        }
        rt.anchoredPosition = new Vector2(xPos, rt.anchoredPosition.y);
        rt.sizeDelta = new Vector2(distanceInContainerBetweenFrames, rt.sizeDelta.y);

        int fps = AnimationManager.Instance.selectedAnimationClip.FPS;
        long msA = AnimationTimeUtils.FrameToMS(kf.Frame, fps);
        long msB = AnimationTimeUtils.FrameToMS(nextFrame.Frame, fps);

        var animationTracksForKF = dataProvider.GetAnimationTracksForFrameContainer(kf);
        if(animationTracksForKF.Count == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        var actingDimTrack = (animationTracksForKF[0] as MovementAnimationTrack).parentDimensionalTrack;
        var dimDriverTargetA = actingDimTrack.GetDriverTarget(msA) as DimensionalMovementDriverTarget;
        var dimDriverTargetB = actingDimTrack.GetDriverTarget(msB) as DimensionalMovementDriverTarget;

        Color colorA = ColorDriverTargetUtil.DimensionalTargetToColor(dimDriverTargetA);
        Color colorB = ColorDriverTargetUtil.DimensionalTargetToColor(dimDriverTargetB);

        if(gradient.Vertex1 != colorA)
        {
            gradient.Vertex1 = colorA;
        }
        if(gradient.Vertex2 != colorB)
        {
            gradient.Vertex2 = colorB;
        }
    }
}
