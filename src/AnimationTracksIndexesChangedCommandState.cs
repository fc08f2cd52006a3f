using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

/// <summary>
/// Undo step for tracks reordered in their clip. The clip's order is set here; the track list
/// view moves its rows itself when it sees this state applied or reverted.
/// </summary>
public class AnimationTracksIndexesChangedCommandState : AnimationCommandState
{
    public Dictionary<BotAnimationTrack, int> newIndexes;
    public Dictionary<BotAnimationTrack, int> oldIndexes;

    public AnimationTracksIndexesChangedCommandState(Dictionary<BotAnimationTrack, int> newIndexes, Dictionary<BotAnimationTrack, int> oldIndexes)
    {
        this.newIndexes = newIndexes ?? new Dictionary<BotAnimationTrack, int>();
        this.oldIndexes = oldIndexes ?? new Dictionary<BotAnimationTrack, int>();
    }

    public override void Apply()
    {
        SetIndexes(newIndexes);
    }

    public override void Revert()
    {
        SetIndexes(oldIndexes);
    }

    private void SetIndexes(Dictionary<BotAnimationTrack, int> indexes)
    {
        foreach (BotAnimationTrack track in indexes.Keys)
        {
            BotAnimationClip clip = track.parentClip ?? AnimationManager.Instance.selectedAnimationClip;
            clip.ChangeTrackIndexes(indexes);
            return;
        }
    }

    public override bool IsEquivilent()
    {
        foreach (KeyValuePair<BotAnimationTrack, int> entry in newIndexes)
        {
            if (!oldIndexes.TryGetValue(entry.Key, out int oldIndex) || oldIndex != entry.Value)
            {
                return false;
            }
        }
        return newIndexes.Count == oldIndexes.Count;
    }

    public override string GetName()
    {
        return "Animation Tracks Reordered";
    }
}
