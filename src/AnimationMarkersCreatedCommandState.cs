using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

/// <summary>
/// Undo step for markers added to tracks and to a clip. Made after the markers were added; it is
/// the inverse of a deletion of the same markers.
/// </summary>
public class AnimationMarkersCreatedCommandState : AnimationCommandState
{
    public Dictionary<BotAnimationTrack, List<AnimationMarker>> tracksToMarkers;
    public BotAnimationClip clip;
    public List<AnimationMarker> clipMarkers;

    private readonly AnimationMarkersDeletedCommandState deletion;

    public AnimationMarkersCreatedCommandState(Dictionary<BotAnimationTrack, List<AnimationMarker>> tracksToMarkers, BotAnimationClip clip, List<AnimationMarker> clipMarkers)
    {
        this.tracksToMarkers = tracksToMarkers ?? new Dictionary<BotAnimationTrack, List<AnimationMarker>>();
        this.clip = clip;
        this.clipMarkers = clipMarkers ?? new List<AnimationMarker>();
        deletion = new AnimationMarkersDeletedCommandState(this.tracksToMarkers, this.clipMarkers, clip);
    }

    public override void Apply()
    {
        deletion.Revert();
    }

    public override void Revert()
    {
        deletion.Apply();
    }

    public override bool IsEquivilent()
    {
        return deletion.IsEquivilent();
    }

    public override string GetName()
    {
        return "Animation Markers Created";
    }
}
