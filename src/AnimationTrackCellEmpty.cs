/*
 * Labels a track whose animatable is missing: it uses the cached animatable name with " (missing)"
 * added, or "Missing Target" when that name is null or empty. The expand icon is always hidden.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

public class AnimationTrackCellEmpty : AnimationTrackCell
{
    public override void Configure(TonicTreeViewItem item)
    {
        base.Configure(item);

        if (animationTrack.cachedAnimatableName != null && animationTrack.cachedAnimatableName != string.Empty)
        {
            trackName.text = animationTrack.cachedAnimatableName + " (missing)";
        }
        else
        {
            trackName.text = "Missing Target";
        }

        expandImageGO.SetActive(false);
    }
}
