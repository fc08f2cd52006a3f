using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;

namespace JalveVio.Ixdevia.UI
{
    /// <summary>
    /// Dope sheet flavour of the keyframes view: one ConsolidatedTrackKeyframesView per single track
    /// of the selected clip, whatever is soloed, each laid on its row of the track list. Dimensional
    /// tracks are split into their internal tracks, which their cells place on their own rows.
    /// </summary>
    public class AnimationKeyframesView_Dope : AnimationKeyframesView
    {
        /// <summary>
        /// Row templates by keyframe kind: plain keyframes (movement and trigger), on/off keyframes,
        /// colour channels with the gradient between keyframes, and media with each clip's bar.
        /// </summary>
        [SerializeField]
        private ConsolidatedTrackKeyframesView viewTemplate;
        [SerializeField]
        private ConsolidatedTrackKeyframesView onOffViewTemplate;
        [SerializeField]
        private ConsolidatedTrackKeyframesView colorViewTemplate;
        [SerializeField]
        private ConsolidatedTrackKeyframesView mediaViewTemplate;

        public override void DrawSelectedAnimation()
        {
            HandleDrawnTracksChanged(GetTracksToDraw(), new List<BotAnimationTrack>());

            base.DrawSelectedAnimation();
        }

        /// <summary>
        /// Each view follows its row: rows move on reorder, expansion and undo, so every view is
        /// put back at its track's offset in the track list.
        /// </summary>
        public override void HandleTracksIndexesChanged()
        {
            foreach (BotAnimationTrack track in consolidatedViews.Keys)
            {
                consolidatedViews[track].SetYPos(tracksView.GetTrackLocalYOffset(track));
            }
        }

        /// <summary>
        /// Every track of the selected clip is on the dope sheet, so a new one is drawn whether or
        /// not it is soloed.
        /// </summary>
        public override void HandleTrackAdded(BotAnimationTrack track)
        {
            HandleDrawnTracksChanged(new List<BotAnimationTrack> { track }, new List<BotAnimationTrack>());
        }

        protected override List<BotAnimationTrack> GetTracksToDraw()
        {
            return SingleTracks(AnimationManager.Instance.selectedAnimationClip.animationTracks);
        }

        /// <summary>
        /// The dope sheet draws every track, soloed or not, so soloing changes nothing here.
        /// </summary>
        protected override void HandleSoloChanged(List<BotAnimationTrack> addedTracks, List<BotAnimationTrack> removedTracks, List<BotAnimationTrack> soloedTracks)
        {
        }

        protected override void HandleDrawnTracksChanged(List<BotAnimationTrack> addedTracks, List<BotAnimationTrack> removedTracks)
        {
            base.HandleDrawnTracksChanged(SingleTracks(addedTracks), SingleTracks(removedTracks));
        }

        protected override GameObject GetTemplate(BotAnimationTrack track)
        {
            if (track is MediaAnimationTrack)
            {
                return mediaViewTemplate.gameObject;
            }
            if (track is OnOffAnimationTrack)
            {
                return onOffViewTemplate.gameObject;
            }
            if (track is MovementAnimationTrack movementTrack && movementTrack.parentDimensionalTrack != null && movementTrack.animatable is IColorableAnimatable)
            {
                return colorViewTemplate.gameObject;
            }
            return viewTemplate.gameObject;
        }

        private List<BotAnimationTrack> SingleTracks(List<BotAnimationTrack> tracks)
        {
            List<BotAnimationTrack> singleTracks = new List<BotAnimationTrack>();
            foreach (BotAnimationTrack track in tracks)
            {
                if (track is DimensionalAnimationTrack dimensionalTrack)
                {
                    singleTracks.AddRange(animationPanel.GetTracksForDimensionalTrack(dimensionalTrack));
                }
                else
                {
                    singleTracks.Add(track);
                }
            }
            return singleTracks;
        }
    }
}
