using JalveVio.Bottango.Articulation;
using JalveVio.Core.UI;

#nullable enable

/// <summary>
/// The data each animation track UI element uses to perform ist work
/// </summary>
public class AnimationTrackCellTreeViewItemData : ITreeViewItemData
{
    /// <summary>
    /// The represented animtion track
    /// </summary>
    public BotAnimationTrack track;

    public AnimationTrackCellTreeViewItemData(BotAnimationTrack track)
    {
        this.track = track;
    }

    public bool CanBeParent()
    {
        return false;
    }

    /// <summary>
    /// Assumes the searched data is of the same type; any other type fails here.
    /// </summary>
    public bool IsEquivilent(ITreeViewItemData? searchedForData)
    {
        return (searchedForData as AnimationTrackCellTreeViewItemData)!.track == track;
    }

    public ISelectable GetSelectable()
    {
        return track;
    }

    public bool CanReorder()
    {
        return true;
    }

    /// <summary>
    /// the name of the track
    /// </summary>
    /// <returns></returns>
    public string GetName()
    {
        // Gives a fallback name when there is no track or no animatable.
        if (track == null)
            return "empty track";
        if (track.animatable == null)
            return "Invalid Track";
        
        return track.animatable.ToString();
    }
}
