/*
 * Draws one track in the graph: it owns a lines view and a handles view, forwards the shared range
 * yMinMax to them, to the click handler and to every image builder, and redraws lines and selected
 * handles when the base rebuilds. SetDataProvider must run first, since it registers for events,
 * configures both children with this view and links the click handler to the handles view; Dispose
 * undoes the registration and disposes both children. SetAnimationTrack supplies the track that
 * handle-type events are matched against.
 */
using DG.Tweening;
using System.Collections.Generic;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalveVio.Ixdevia.UI
{
    public class ConsolidatedGraphTrackKeyframesView : ConsolidatedTrackKeyframesView, IEventResponder
    {
        [SerializeField]
        private GraphTrackHandlesView handlesView;

        [SerializeField]
        private GraphTrackLinesView trackLinesView;

        public Bottango.Articulation.BotAnimationTrack track;
        /// <summary>
        /// Last range given to UpdateYMinMax, kept so builders created later get the same range.
        /// </summary>
        private Vector2 lastYMinMax;

        public override void SetDataProvider(IConsolodatedTrackKeyframesViewDataProvider dataProvider)
        {
            base.SetDataProvider(dataProvider);

            EventsManager.Instance.RegisterResponder(this, true);

            trackLinesView.Configure(this);
            handlesView.Configure(this);

            clickHandler.nextPassDownInteractionHandler = handlesView;
        }

        public void SetAnimationTrack(Bottango.Articulation.BotAnimationTrack track)
        {
            this.track = track;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Registration is undone only while EventsManager.Instance still exists.
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }

            trackLinesView.Dispose();
            handlesView.Dispose();
        }

        protected override void RebuildOthers()
        {
            trackLinesView.Draw();

            HashSet<Bottango.Articulation.BotKeyframe> selectedSet = new HashSet<Bottango.Articulation.BotKeyframe>();
            // selected and keyframes are read as parallel arrays; selected entries with a null
            // keyframe are skipped, and the set collapses duplicates.
            for (int i = 0; i < selected.Length; i++)
            {
                if (selected[i] && keyframes[i] != null)
                {
                    selectedSet.Add(keyframes[i] as Bottango.Articulation.BotKeyframe);
                }
            }
            handlesView.SetHandles(selectedSet);
            handlesView.UpdateAllHandles();
        }

        public void UpdateYMinMax(Vector2 yMinMax)
        {
            lastYMinMax = yMinMax;
            handlesView.UpdateYMinMax(yMinMax);
            clickHandler.UpdateYMinMax(yMinMax);
            foreach (var builder in imageBuilders)
            {
                builder.UpdateYMinMax(yMinMax);
            }

            trackLinesView.UpdateYMinMax(yMinMax);
        }

        protected override void InstantiateAndRemoveBuilders(IFrameContainer[] kfs)
        {
            // Every builder, new or kept, is given lastYMinMax after the base call.
            base.InstantiateAndRemoveBuilders(kfs);

            foreach (var builder in imageBuilders)
            {
                builder.UpdateYMinMax(lastYMinMax);
            }
        }

        public void HandleTrackIndexesChanged(int index, IPassDownInteractionHandler passHandler)
        {
            handlesView.UpdateIndex(index);
            trackLinesView.UpdateIndex(index);

            // Handles pass interaction on to passHandler: boxSelection for the bottom view,
            // otherwise the click handler of the view below.
            handlesView.nextPassDownInteractionHandler = passHandler;
            trackLinesView.UpdateColors();
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is Bottango.UI.UIEvent_KeyframesHandleTypeChanged ev)
            {
                foreach (var keyframe in ev.keyframes)
                {
                    // One matching keyframe is enough because UpdateAllHandles refreshes the whole
                    // track, so the loop returns on the first hit.
                    if (keyframe.animationTrack == track)
                    {
                        handlesView.UpdateAllHandles();
                        return;
                    }
                }
            }
        }

        public List<GraphHandleView> GetAllCurrentHandleView()
        {
            return handlesView.GetAllCurrentHandleView();
        }
    }
}
