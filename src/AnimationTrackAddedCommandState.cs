using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

/// <summary>
/// Undo step for a track added to its clip. Made after the track was added, so its index in the
/// clip is known and redo puts it back there.
/// </summary>
public class AnimationTrackAddedCommandState : AnimationCommandState
{
    public BotAnimationTrack track;
    public int index;

    public AnimationTrackAddedCommandState(BotAnimationTrack track)
    {
        this.track = track;
        index = track.parentClip != null ? track.parentClip.animationTracks.IndexOf(track) : -1;
    }

    public override void Apply()
    {
        AnimationTracksRemovedCommandState.RestoreTracks(new Dictionary<BotAnimationTrack, int>() { { track, index } });
    }

    public override void Revert()
    {
        AnimationTracksRemovedCommandState.RemoveTracks(new List<BotAnimationTrack>() { track });
    }

    public override bool IsEquivilent()
    {
        return track == null;
    }

    public override string GetName()
    {
        return "Animation Track Added";
    }
}
