/*
 * Shows a media track: the row label is the media path's name, and expanding switches the row
 * height between startSize and expandedSize. Adding a keyframe places a media keyframe as long as
 * the media at the selected frame, but only when that frame has none, and registers it for undo.
 * The mute toggle is the inverse of the track's muted flag.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

public class AnimationTrackCellMedia : AnimationTrackCell
{
    public LayoutElement layoutElement;

    public float startSize;

    public float expandedSize;

    public JalveVioToggle muteToggle;

    public override void Configure(TonicTreeViewItem item)
    {
        base.Configure(item);
        trackName.text = (animationTrack.animatable as BotMediaEffector).mediaPath.GetName(false);

        layoutElement.minHeight = startSize;
        // The toggle is on when the track is not muted, matching the inverted mapping in
        // ToggleMute.
        muteToggle.SetState(!((animationTrack as MediaAnimationTrack).muted), false);
    }

    public override void HandleAddKeyframeClicked()
    {
        base.HandleAddKeyframeClicked();

        //only add if none on frame
        if (animationTrack.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) == null)
        {
            // The keyframe length is the media's length in milliseconds.
            BotKeyframe keyframe = new MediaKeyframe(animationTrack, AnimationManager.Instance.SelectedFrame, (animationTrack.animatable as BotMediaEffector).lengthInMS);
            animationTrack.AddKeyframes(new List<BotKeyframe>() { keyframe });

            Dictionary<BotAnimationTrack, List<BotKeyframe>> addedKeyframes = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
            addedKeyframes.Add(keyframe.animationTrack, new List<BotKeyframe>() { keyframe });
            // Registered after the keyframe is added, with an empty neighbor list, so undo can
            // remove this single keyframe.
            StudioUndo.Instance.RegisterCommandState(new KeyframesAddedCommandState(addedKeyframes, new List<KeyframeInsertionNeighbor>()));
        }
    }

    public override void ToggleExpand(bool playTweener)
    {
        // The height is chosen from isExpanded before base.ToggleExpand runs, so an expanded row
        // gets startSize.
        if (isExpanded)
        {
            layoutElement.minHeight = startSize;
        }
        else
        {
            layoutElement.minHeight = expandedSize;
        }
        base.ToggleExpand(playTweener);
    }

    public void ToggleMute(bool toggleIsOn)
    {
        (animationTrack as MediaAnimationTrack).SetMute(!toggleIsOn);
    }
}
