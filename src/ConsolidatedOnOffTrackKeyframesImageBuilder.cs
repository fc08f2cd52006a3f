/*
 * Keyframe image builder for on/off tracks: keyframes whose On flag is set keep the base
 * selected/unselected sprites, and off keyframes are drawn with a separate pair of off sprites
 * whose UVs are cached in Configure next to the base ones.
 */
using UnityEngine;
using UnityEngine.Sprites;

public class ConsolidatedOnOffTrackKeyframesImageBuilder : ConsolidatedTrackKeyframesImageBuilder
{
    [SerializeField] private Sprite unselectedOffSprite;
    [SerializeField] private Sprite selectedOffSprite;

    protected Vector4 unselectedOffUVs;
    protected Vector4 selectedOffUVs;

    public override void Configure(ConsolidatedTrackKeyframesView parentConsolidatedView)
    {
        base.Configure(parentConsolidatedView);
        unselectedOffUVs = DataUtility.GetOuterUV(unselectedOffSprite);
        selectedOffUVs = DataUtility.GetOuterUV(selectedOffSprite);
    }

    protected override Vector4 GetSpriteUV(bool selected, IFrameContainer frameContainer)
    {
        OnOffKeyframe kf = frameContainer as OnOffKeyframe;
        if (kf.On)
        {
            return base.GetSpriteUV(selected, frameContainer);
        }
        // Selection picks between the two off sprites the same way the base class picks for on
        // keyframes.
        if (selected == false)
        {
            return unselectedOffUVs;
        }
        return selectedOffUVs;
    }
}
