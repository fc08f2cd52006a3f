/*
 * Keeps the animation clips of a Unity scene, tracks which clip is selected, and holds the player,
 * solo-track and copy/paste helpers that act on it. Start resets to a single default clip,
 * registers for events and initialises the player. Update then ticks the player and refreshes
 * cached curves on every clip each frame. Clip and track edits send UI events and usually jog the
 * player back to the current playtime, and HandleEvent re-jogs or toggles curve caching in
 * response to keyframe, undo, media and mode events. Curve caching is turned on only for the
 * selected clip, and only while in Animate mode.
 */
using System.Collections.Generic;
using System.Linq;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using System;
using static JalveVio.Bottango.UI.EventsDispatcherManager;

namespace JalveVio.Bottango.Articulation
{
    public class AnimationManager : UnityEngine.MonoBehaviour, IEventResponder
    {
        /// <summary>
        /// Set once a lookup succeeds so FindObjectOfType runs only until an instance is found, and
        /// cleared again in OnDestroy.
        /// </summary>
        static bool instanceSet = false;
        static AnimationManager _instance;
        public static AnimationManager Instance
        {
            get
            {
                if (!instanceSet)
                {
                    // When no manager exists, nothing is cached, so every access warns and
                    // searches again until one appears.
                    _instance = UnityEngine.Object.FindObjectOfType<AnimationManager>();
                    if (_instance != null)
                    {
                        instanceSet = true;
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Missing reference to Animation Manager singleton instance. This may be ok if you are outside of studio scene...");
                        return null;
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Start and Clear leave one default clip here, and deleting the last clip adds a new
        /// default, so these paths never leave the list empty.
        /// </summary>
        public List<BotAnimationClip> animationClips;
        public BotAnimationClip selectedAnimationClip;

        /// <summary>
        /// The helpers are created once with the component; only copyPaste is replaced, by Clear.
        /// </summary>
        public AnimationPlayer animationPlayer = new AnimationPlayer();
        public SoloTracks soloTracks = new SoloTracks();
        public AnimationCopyPaste copyPaste = new AnimationCopyPaste();

        public bool enableFullscreenVideo;

        /// <summary>
        /// Clamps the player's frame to the selected clip's length, e.g. a selectedFrame of 350 on
        /// a clip with durationInFrames 300 yields 300; needs a selected clip.
        /// </summary>
        public int SelectedFrame
        {
            get
            {
                if (animationPlayer.selectedFrame > selectedAnimationClip.durationInFrames)
                    return selectedAnimationClip.durationInFrames;
                else
                    return animationPlayer.selectedFrame;
            }
        }

        void Start()
        {
            // Clear runs first so a selected clip exists before this manager can receive events,
            // since most HandleEvent cases dereference selectedAnimationClip.
            Clear();
            EventsManager.Instance.RegisterResponder(this);
            animationPlayer.Init();
        }

        // Update is called once per frame
        void Update()
        {
            animationPlayer.Update();

            // Every clip is refreshed, selected or not.
            foreach (var anim in animationClips)
            {
                anim.UpdateCacheCurves();
            }
        }

        private void LateUpdate()
        {
            animationPlayer.LateUpdate();
        }

        private void OnDestroy()
        {
            if (EventsManager.Instance != null)
                EventsManager.Instance.RegisterResponder(this, false);

            // Resetting the cache makes the next Instance access search the scene again instead of
            // returning a destroyed object.
            instanceSet = false;
            _instance = null;
        }



        /// <summary>
        /// Appends, announces, then selects, so a newly added clip always becomes the selected one.
        /// </summary>
        public void AddAnimationClip(BotAnimationClip clip)
        {
            animationClips.Add(clip);
            EventsManager.Instance.SendEvent(new UIEvent_BotAnimationClipAdded(clip));

            SelectAnimationClip(clip);
        }

        /// <summary>
        /// desiredIndex counts positions after the clip is removed; a clip not in the list is
        /// simply inserted, and an index past Count throws.
        /// </summary>
        public void SetAnimationClipIndex(BotAnimationClip clip, int desiredIndex)
        {
            animationClips.Remove(clip);
            animationClips.Insert(desiredIndex, clip);
        }

        /// <summary>
        /// Returns the default clip created when the last one is deleted, or null otherwise, so the
        /// caller can restore that exact clip later. Selection always moves to the first clip, even
        /// if the deleted clip was not selected. E.g. deleting the only clip adds "Default
        /// Animation", which AddAnimationClip selects, so the select at the end returns early.
        /// </summary>
        public BotAnimationClip DeleteAnimationClip(BotAnimationClip clip)
        {
            animationClips.Remove(clip);
            EventsManager.Instance.SendEvent(new UIEvent_BotAnimationClipRemoved(clip));

            BotAnimationClip replacement = null;

            if (animationClips.Count == 0)
            {
                replacement = new BotAnimationClip(30, 300, "Default Animation");
                AddAnimationClip(replacement);
            }

            SelectAnimationClip(animationClips[0]);
            return replacement;
        }

        /// <summary>
        /// Removes a clip and restores a previously deleted animation in its place, selecting it
        /// </summary>
        /// <param name="clip"></param>
        /// <param name="restoredReplacement"></param>
        public void DeleteAnimationClip(BotAnimationClip clip, BotAnimationClip restoredReplacement)
        {
            animationClips.Remove(clip);
            EventsManager.Instance.SendEvent(new UIEvent_BotAnimationClipRemoved(clip));

            // AddAnimationClip already selects the restored clip, so the next call returns early
            // and sends no second selection event.
            AddAnimationClip(restoredReplacement);
            SelectAnimationClip(restoredReplacement);
        }

        public void SelectAnimationClip(BotAnimationClip clip, long? withStartTime = null, bool playOnComplete = false, bool recordOnComplete = false)
        {
            // Reselecting the current clip does nothing: no events, no jog and no start of play or
            // record.
            if (selectedAnimationClip == clip) return;

            var prevClip = selectedAnimationClip;
            selectedAnimationClip = clip;
            // Solo tracks are cleared on every clip change.
            soloTracks.Clear();

            // Caching moves with the selection: the old clip stops caching and the new one caches
            // only in Animate mode, matching the mode cases in HandleEvent.
            if (prevClip != null)
                prevClip.SetCacheCurves(false);

            if (EventsDispatcherManager.Instance.GetCurrentMode() == Mode.Animate)
            {
                selectedAnimationClip.SetCacheCurves(true);
            }

            EventsManager.Instance.SendEvent(new UIEvent_RebuildAnimationTrackColors());


            EventsManager.Instance.SendEvent(new UIEvent_BotAnimationClipSelected(selectedAnimationClip, prevClip));

            // With a start time, moving the playhead is left to the AttemptSetPlaytime event and
            // its flags. Without one, the player jogs in place and starts recording or playback
            // itself from the callback.
            if (withStartTime != null)
            {
                if (recordOnComplete || playOnComplete)
                {
                    var setPlaytimeEvent = new UIEvent_AttemptSetPlaytime((long)withStartTime, true);

                    // Recording wins when both recordOnComplete and playOnComplete are true; the
                    // same holds in the callback below.
                    if (recordOnComplete)
                        setPlaytimeEvent.recordOnComplete = true;
                    else
                        setPlaytimeEvent.playOnComplete = true;

                    setPlaytimeEvent.isAPICalled = true;
                    EventsManager.Instance.SendEvent(setPlaytimeEvent);
                }
                else
                {
                    EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime((long)withStartTime, true));
                }
            }
            else
            {
                if (playOnComplete || recordOnComplete)
                {
                    // The callback ignores its completed argument and starts record or play either
                    // way.
                    animationPlayer.JogToCurrentPlaytime(false, true, (completed) =>
                    {
                        if (recordOnComplete)
                            animationPlayer.StartRecord();
                        else
                            animationPlayer.StartPlay();
                    });
                }
                else
                {
                    animationPlayer.JogToCurrentPlaytime(false, true);
                }
            }

        }

        /// <summary>
        /// All follow-up work runs only when the clip accepts the track. Without indexOverride the
        /// colors are rebuilt; with it, the track is moved to that index instead. The track is then
        /// soloed, announced and added to the selection, and the player jogs only in Animate mode.
        /// </summary>
        public void AddTrack(BotAnimationTrack animationTrack, int? indexOverride = null)
        {
            if (selectedAnimationClip.AddTrack(animationTrack))
            {
                if (indexOverride != null)
                {
                    // The reorder goes through the track's own parentClip, passing a one-entry
                    // track-to-index map.
                    animationTrack.parentClip.ChangeTrackIndexes(new Dictionary<BotAnimationTrack, int>() { { animationTrack, (int)indexOverride } });
                }
                else
                {
                    EventsManager.Instance.SendEvent(new UIEvent_RebuildAnimationTrackColors());
                }

                // Solo, selection and jog follow only when the clip accepts the track.
                Instance.soloTracks.AddSoloTracks(new List<BotAnimationTrack>() { animationTrack });

                EventsManager.Instance.SendEvent(new UIEvent_AnimationTrackCreated(animationTrack));
                StudioSelectionManager.Instance.AnimationTrackSelectionSet.AddToSelection((ISelectable)animationTrack);

                if (EventsDispatcherManager.Instance.GetCurrentMode() == Mode.Animate)
                {
                    animationPlayer.JogToCurrentPlaytime(false, true);
                }
            }
        }


        /// <summary>
        /// Removes the tracks from the selected clip, then stops their media, drops them from
        /// selection and solos, and announces the change. Unlike AddTrack, this jogs the player
        /// whatever the current mode.
        /// </summary>
        public void RemoveTracks(List<BotAnimationTrack> animationTracksToDelete)
        {
            selectedAnimationClip.RemoveTracks(animationTracksToDelete);


            foreach (var track in animationTracksToDelete)
            {
                // Tracks whose animatable is a media effector are told playback stopped and their
                // effector is paused.
                if (track is MediaAnimationTrack && track.animatable is BotMediaEffector)
                {
                    (track as MediaAnimationTrack).HandlePlayStopped();
                    ((track as MediaAnimationTrack).animatable as BotMediaEffector).Pause();
                }
            }

            // Copied one by one because a List of tracks cannot be passed as a List of
            // ISelectable.
            List <ISelectable> trackSelectables = new List<ISelectable>();
            foreach (var track in animationTracksToDelete)
            {
                trackSelectables.Add(track);
            }

            StudioSelectionManager.Instance.AnimationTrackSelectionSet.DeregisterSelectables(trackSelectables);

            EventsManager.Instance.SendEvent(new UIEvent_RebuildAnimationTrackColors());
            EventsManager.Instance.SendEvent(new UIEvent_AnimationTracksRemoved(animationTracksToDelete));

            soloTracks.RemoveSoloTracks(animationTracksToDelete);
            animationPlayer.JogToCurrentPlaytime(false, true);
        }

        
        /// <summary>
        /// Sends a jog of a driver target into a keyframe on the selected clip at SelectedFrame.
        /// The first track bound to the driver's animatable, or to one of its siblings, gets it. If
        /// no track matches, a new track is created, added and recorded as one undo step. Extra
        /// undo state for the keyframes is made only when the track already existed.
        /// </summary>
        public void HandleKeyframableJog(IAnimatableDriverTarget driverTarget, int? soloedDimensionalIndex)
        {
            BotAnimationTrack track = null;
            IAnimatable associatedAnimatable = driverTarget.GetAnimatableDriver().GetAnimatable();
            foreach (var eligableTrack in selectedAnimationClip.animationTracks)
            {
                // The sibling check lets a track bound to one animatable of a driver take
                // keyframes jogged on its sibling animatables.
                if (eligableTrack.animatable != null && (eligableTrack.animatable == associatedAnimatable || eligableTrack.animatable.GetAnimatableDriver().GetAllSiblingAnimatables().Contains(associatedAnimatable)))
                {
                    //we found the track that drove this
                    track = eligableTrack;
                    break;
                }
            }


            // Captured before the track is created, so a new track's keyframes are not also
            // recorded as a separate keyframe undo step.
            bool newTrackCreated = track == null;
            if (track == null)
            {
                // We have an animatable driver with no track to add to, so create a new track.
                track = driverTarget.GetAnimatableDriver().GetAnimatable().CreateNewTrack(selectedAnimationClip);
                AddTrack(track);
                StudioUndo.Instance.RegisterCommandState(new AnimationTrackAddedCommandState(track));
            }


            // Set keyframes on applicable animatable driver targets.
            var keyframeInsertResults = track.SetKeyframeOrGetAnInsert(driverTarget, SelectedFrame, soloedDimensionalIndex);

            //if results only returned an added keyframe after setting a keyframe within the track, then make an unedited keyframe undo state
            if (keyframeInsertResults.Count > 0 && !newTrackCreated)
            {
                //first, gather all keyframe and neighbor info, so we can make a KeyframesAddedCommandState
                var addedKeyframes = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
                var neighbors = new List<KeyframeInsertionNeighbor>();

                // Groups inserted keyframes by their own track and collects both neighbors of
                // each, e.g. two inserts on track A and one on B give A:[k1,k2], B:[k3]. Null
                // neighbors are skipped.
                foreach (var keyframeInsert in keyframeInsertResults)
                {
                    if (keyframeInsert.prevNeighbor != null)
                        neighbors.Add(keyframeInsert.prevNeighbor);
                    
                    if (keyframeInsert.nextNeighbor != null)
                        neighbors.Add(keyframeInsert.nextNeighbor);

                    if (!addedKeyframes.ContainsKey(keyframeInsert.insertedFrame.animationTrack))
                        addedKeyframes.Add(keyframeInsert.insertedFrame.animationTrack, new List<BotKeyframe>());

                    addedKeyframes[keyframeInsert.insertedFrame.animationTrack].Add(keyframeInsert.insertedFrame);
                }

                StudioUndo.Instance.RegisterCommandState(new KeyframesAddedCommandState(addedKeyframes, neighbors));
            }
        }



        /// <summary>
        /// Keyframe add, keyframe remove and undo cases skip the jog while the player records or
        /// snapshot-records.
        /// </summary>
        public void HandleEvent(BaseEvent baseEvent)
        {
            switch (baseEvent)
            {
                case UIEvent_AnimationKeyframesAddedToTrack _:
                    if (!animationPlayer.Recording && !animationPlayer.SnapshotRecording())
                        animationPlayer.JogToCurrentPlaytime(false, true);
                    break;

                case UIEvent_UndoStackChanged stackChanged:
                    if (!animationPlayer.Recording && !animationPlayer.SnapshotRecording())
                    {
                        // Only undo and redo steps that contain keyframe edits re-jog; a newly
                        // added command is excluded.
                        if (StudioUndo.CommandStateIsOrContainsType<KeyframeEditedCommandState>(stackChanged.commandState)
                            && stackChanged.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                            animationPlayer.JogToCurrentPlaytime(false, true);
                    }
                    break;

                // Only a MediaManager provider is handled. In every clip, media keyframes on
                // tracks bound to the effector for the new path get their length refreshed.
                // Nothing happens when no effector matches the path.
                case UIEvent_MediaPathChanged pathChanged:
                    if (pathChanged.mediaProvider is MediaManager)
                    {
                        BotMediaEffector effector = (pathChanged.mediaProvider as MediaManager).GetMediaEffectorForPath(pathChanged.newPath);
                        if (effector != null)
                        {
                            foreach (var animClip in animationClips)
                            {
                                foreach (var track in animClip.animationTracks)
                                {
                                    if (track.animatable != null && track is MediaAnimationTrack && track.animatable == effector)
                                    {
                                        foreach (MediaKeyframe keyframe in (track as MediaAnimationTrack).GetAllKeyframes())
                                        {
                                            keyframe.UpdateLength();
                                        }
                                    }
                                }
                            }

                        }
                    }
                    
                    break;

                case UIEvent_KeyframeEligableJogBegan keyframeProvidedChanged:
                    // Jogs become keyframes only while ControlSchemeManager has no editInstance,
                    // and each target is handled in turn against the same selected clip.
                    if (ControlSchemeManager.Instance.editInstance == null)
                    {
                        foreach (var driverTarget in keyframeProvidedChanged.targets)
                        {
                            HandleKeyframableJog(driverTarget, keyframeProvidedChanged.soloedDimensionalIndex);
                        }
                    }
                    break;

                case UIEvent_CreateAnimationTrackClicked _:
                    // A jog never carries media, so a media track is made here: the user picks one
                    // of the media that has no track in the clip yet, and the new track is one
                    // undo step.
                    List<MediaPath> tracked = selectedAnimationClip.animationTracks.Where(t => t.animatable is BotMediaEffector).Select(t => (t.animatable as BotMediaEffector).mediaPath).ToList();
                    // The media already tracked in the clip is passed to the modal. The callback
                    // reads selectedAnimationClip at the moment the user picks, not when the modal
                    // opened.
                    EventsManager.Instance.SendEvent(new UIEvent_ShowMediaSelectModal(MediaManager.Instance, tracked, mediaPath =>
                    {
                        BotAnimationTrack track = MediaManager.Instance.GetMediaEffectorForPath(mediaPath).CreateNewTrack(selectedAnimationClip);
                        AddTrack(track);
                        StudioUndo.Instance.RegisterCommandState(new AnimationTrackAddedCommandState(track));
                        EventsManager.Instance.SendEvent(new UIEvent_HideMediaSelectModal());
                    }, null, "Create a Media Track", "Choose the audio or video file the new track plays.",
                        "No Media Without a Track", "Every imported audio and video file has a track in this animation. Import more in the media tab."));
                    break;

                case UIEvent_AnimationKeyframesRemovedFromTrack _:
                    if (!animationPlayer.Recording && !animationPlayer.SnapshotRecording())
                        animationPlayer.JogToCurrentPlaytime(false, true);
                    break;

                case UIEvent_SetModeAnimate _:
                    {
                        // Mode events toggle caching on the selected clip only; other clips are
                        // handled when selection changes.
                        selectedAnimationClip.SetCacheCurves(true);
                    }
                    break;

                case UIEvent_SetModeConfigure _:
                case UIEvent_SetModeHardware _:
                case UIEvent_SetModeMedia _:
                    {
                        selectedAnimationClip.SetCacheCurves(false);
                    }
                    break;
            }
        }



        /// <summary>
        /// Replaces all clips with one new default clip, which AddAnimationClip announces and
        /// selects. It then pauses and clears the player and starts a fresh copy/paste buffer.
        /// </summary>
        public void Clear()
        {
            animationClips = new List<BotAnimationClip>();
            BotAnimationClip defaultClip = new BotAnimationClip(30, 300, "Default Animation");
            AddAnimationClip(defaultClip);
            selectedAnimationClip = defaultClip;

            // The pause request comes before Clear.
            animationPlayer.RequestPause();
            animationPlayer.Clear();
            copyPaste = new AnimationCopyPaste();
        }
    }
}
