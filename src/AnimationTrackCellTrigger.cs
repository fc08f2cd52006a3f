using JalveVio.Bottango.Articulation;
using UnityEngine;

#nullable enable

/// <summary>
/// The animation track UI element when viewing tracks
/// for a trigger
/// </summary>
public class AnimationTrackCellTrigger : AnimationTrackCell
{
    /// <summary>
    /// Object used as a filler space since there is no expanded subcell element for this track
    /// </summary>
    [SerializeField] GameObject markerSpacer = null!;

    /// <summary>
    /// The base sets animationTrack, and the name is read from it afterwards.
    /// </summary>
    public override void Configure(TonicTreeViewItem item)
    {
        base.Configure(item);
        trackName.text = (animationTrack.animatable as Part)!.Name;

        expandImageGO.SetActive(false);
    }

    /// <summary>
    /// User called to add a trigger keyframe
    /// </summary>
    public override void HandleAddKeyframeClicked()
    {
        base.HandleAddKeyframeClicked();

        // Adds a keyframe only when the selected frame is empty, so repeated clicks never stack
        // keyframes.
        if (animationTrack.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) == null)
        {
            BotKeyframe newKeyframe = new TriggerKeyframe(animationTrack, AnimationManager.Instance.SelectedFrame);
            animationTrack.AddKeyframes(new System.Collections.Generic.List<BotKeyframe>() { newKeyframe });

            var keyframesAdded = new System.Collections.Generic.Dictionary<BotAnimationTrack, System.Collections.Generic.List<BotKeyframe>>();
            keyframesAdded.Add(newKeyframe.animationTrack, new System.Collections.Generic.List<BotKeyframe>() { newKeyframe });
            StudioUndo.Instance.RegisterCommandState(new KeyframesAddedCommandState(keyframesAdded, new System.Collections.Generic.List<KeyframeInsertionNeighbor>()));
        }
    }

    /// <summary>
    /// Sets the spacer before the base flips isExpanded, the same as in the on/off cell.
    /// </summary>
    public override void ToggleExpand(bool playTweener)
    {
        markerSpacer.SetActive(!isExpanded);
        base.ToggleExpand(playTweener);
    }
}
