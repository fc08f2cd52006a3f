using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for moving one animation marker to another frame. Clip markers (no parent track)
/// are given their clip, so it can re-sort them.
/// </summary>
public class AnimationMakerEditedCommandState : AnimationCommandState
{
    public AnimationMarker marker;
    public BotAnimationClip clip;

    public int oldFrame;
    public int newFrame;

    public AnimationMakerEditedCommandState(AnimationMarker marker) : this(marker, null)
    {
    }

    public AnimationMakerEditedCommandState(AnimationMarker marker, BotAnimationClip clip)
    {
        this.marker = marker;
        this.clip = clip;
        oldFrame = marker.frame;
        newFrame = marker.frame;
    }

    /// <summary>
    /// Stores the marker's current frame as the frame to apply.
    /// </summary>
    public void Capture()
    {
        newFrame = marker.frame;
    }

    public override void Apply()
    {
        SetFrame(newFrame);
    }

    public override void Revert()
    {
        SetFrame(oldFrame);
    }

    private void SetFrame(int frame)
    {
        marker.frame = frame;
        if (marker.parentTrack != null)
        {
            marker.parentTrack.SortMarkers();
        }
        else if (clip != null)
        {
            clip.SortMarkers();
        }
        EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersChanged(marker.parentTrack, new List<AnimationMarker>() { marker }));
    }

    public override bool IsEquivilent()
    {
        return oldFrame == newFrame;
    }

    public override string GetName()
    {
        return "Animation Marker Edited";
    }
}
