using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

#nullable enable

/// <summary>
/// Class holding the list of colors for tracks passed
/// down to each track cell
/// </summary>
public class AnimationTrackColors : MonoBehaviour, IEventResponder
{
    /// <summary>
    /// The list of primary colors to pick from
    /// </summary>
    [SerializeField] List<Color> primaryColors;

    /// <summary>
    /// The list of secondary colors to pick from
    /// </summary>
    [SerializeField] List<Color> secondaryColors;

    /// <summary>
    /// tracks use colors from the list based on index - this dicionary will store "track to color list"
    /// relationships
    /// </summary>
    Dictionary<BotAnimationTrack, int> tracksToColor = new Dictionary<BotAnimationTrack, int>();

    public void Start()
    {
        EventsManager.Instance.RegisterResponder(this, true);

        UpdateColors();
    }

    public void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    /// <summary>
    /// A track that is not in the dictionary, for example an invalid one, gets the first colour
    /// pair.
    /// </summary>
    public TrackColors GetTrackColorsForTrack(BotAnimationTrack track)
    {
        if (tracksToColor.ContainsKey(track))
        {
            // Assumes secondaryColors has at least as many entries as primaryColors, because the
            // index wraps on primaryColors.Count.
            return new TrackColors(primaryColors[tracksToColor[track]], secondaryColors[tracksToColor[track]]);
        }
        return new TrackColors(primaryColors[0], secondaryColors[0]);
    }

    /// <summary>
    /// Rebuilds the tracks to color dictionary
    /// </summary>
    public void UpdateColors()
    {
        // Rebuilt from scratch so removed or reordered tracks drop their old colours.
        tracksToColor = new Dictionary<BotAnimationTrack, int>();

        //starting fresh - the whole dictionary will be added to
        int colorIndex = 0;
        var invalidTracks = AnimationManager.Instance.selectedAnimationClip!.GetInvalidAnimationTracks();
        for (int i = 0; i < AnimationManager.Instance.selectedAnimationClip!.animationTracks.Count; i++)
        {
            BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.animationTracks[i];

            //don't color invalid track
            if (invalidTracks.Contains(track))
                continue;

            //for dimensional tracks, add the dict value for the outer track, as well as
            //the internal ones that will be brought into display during expansion
            //incriment the color counter as we go
            if (track is DimensionalAnimationTrack)
            {
                // The outer track takes the colour index of its first dimension before the counter
                // moves on.
                tracksToColor.Add(track, colorIndex);

                List<int> expandedTrackIndexes = (track.animatable as IDimensionalAnimatable)!.GetAnimatableDimensionIndexes();
                for (int j = 0; j < expandedTrackIndexes.Count; j++)
                {
                    // Each expanded dimension gets its own colour, and the counter wraps back to
                    // 0. For example, with 4 colours a fifth track gets colour 0 again.
                    tracksToColor.Add((track as DimensionalAnimationTrack)!.internalTracks[expandedTrackIndexes[j]], colorIndex);
                    colorIndex++;

                    if (colorIndex >= primaryColors.Count)
                        colorIndex = 0;
                }
            }
            else//normal tracks just get colors normally
            {
                tracksToColor.Add(track, colorIndex);
                colorIndex++;

                if (colorIndex >= primaryColors.Count)
                    colorIndex = 0;
            }
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_RebuildAnimationTrackColors)
            UpdateColors();
    }

    /// <summary>
    /// Helper struct for returning a set of two colors
    /// </summary>
    public struct TrackColors
    {
        public Color primary;
        public Color secondary;

        public TrackColors(Color primary, Color secondary)
        {
            this.primary = primary;
            this.secondary = secondary;
        }
    }
}
