/*
 * Data source for a consolidated keyframe view. It gives the frame duration, the frame containers
 * and selection flags for the view's frame indexes, the selectables for one frame, and the tracks
 * behind a container. It also receives pointer-down clicks on a track.
 */
using CalveVan;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.CoreAnimation;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.Video;

public interface IConsolodatedTrackKeyframesViewDataProvider
{
    int GetFrameDurration();
    IFrameContainer[] GetFrameContainersAtFrameIndexes(ConsolidatedTrackKeyframesView consolidatedView);
    bool[] GetSelectedFramesAtFrameIndexes(ConsolidatedTrackKeyframesView consolidatedView);
    void HandleTrackClickPointerDown(IFrameContainer selected);

    List<ISelectable> GetSelectablesForFrame(ConsolidatedTrackKeyframesView consolidatedView, int frame);

    List<BotAnimationTrack> GetAnimationTracksForFrameContainer(IFrameContainer frameContainer);
}
