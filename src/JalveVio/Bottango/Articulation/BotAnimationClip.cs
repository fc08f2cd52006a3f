/*
 * Holds one animation clip: its frame rate, length in frames, tracks and markers, plus a work area
 * and a record area kept inside the duration. Json.NET serializes it, and the cache fields are
 * excluded. Tracks are filtered through GetInvalidAnimationTracks, which combines obscured tracks
 * with tracks whose animatable is null. GetValidTracks then feeds both playback targets and curve
 * gathering. Edits to tracks or duration call SetCacheCurvesDirty, which only raises a flag;
 * UpdateCacheCurves, called repeatedly, passes that flag to the curve cache and sends the began
 * and completed events. Marker edits and track reordering report to the rest of the app through
 * EventsManager events.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using UnityEngine;


namespace JalveVio.Bottango.Articulation
{
    public class BotAnimationClip
    {
        public int FPS;
        public int durationInFrames;
        /// <summary>
        /// Computed on every read from durationInFrames and FPS through
        /// AnimationTimeUtils.FrameToMS, so it follows ChangeDuration without being stored.
        /// </summary>
        public long DurationInMS
        {
            get { return AnimationTimeUtils.FrameToMS(durationInFrames, FPS); }
        }
        public string name;

        public bool loop;

        /// <summary>
        /// Work and record areas are frame ranges whose end lies above their start. ChangeDuration
        /// and InitAsRestored clamp them so each end stays within durationInFrames, and on restore
        /// the record area is placed inside the work area.
        /// </summary>
        public int workAreaStart;
        public int workAreaEnd;
        public int recordAreaStart;
        public int recordAreaEnd;

        /// <summary>
        /// A non-null cachedCurves is what turns caching on (see ShouldCache). cacheDirty records
        /// edits not yet passed to the cache, and cacheCompleted records whether the completed
        /// event has been sent for the current fill.
        /// </summary>
        [JsonIgnore]
        private BotAnimationClipCurveCache cachedCurves;
        [JsonIgnore]
        private bool cacheDirty;
        [JsonIgnore]
        private bool cacheCompleted;

        public List<BotAnimationTrack> animationTracks = new List<BotAnimationTrack>();
        public List<AnimationMarker> markers = new List<AnimationMarker>();

        /// <summary>
        /// durationInFrames is still 0 here, so both area ends start at 0. InitAsRestored treats
        /// that 0,0 work area as a legacy clip and widens it to the full duration.
        /// </summary>
        public BotAnimationClip()
        {
            animationTracks = new List<BotAnimationTrack>();
            markers = new List<AnimationMarker>();
            workAreaEnd = durationInFrames;
            recordAreaEnd = workAreaEnd;
        }


        public BotAnimationClip(int FPS, int durationInFrames, string name)
        {
            this.FPS = FPS;
            this.durationInFrames = durationInFrames;
            this.name = name;
            animationTracks = new List<BotAnimationTrack>();
            markers = new List<AnimationMarker>();
            workAreaEnd = durationInFrames;
            recordAreaEnd = workAreaEnd;
        }

        /// <summary>
        /// Delegates to each track in turn.
        /// </summary>
        public void PrepareForSerialization()
        {
            foreach (BotAnimationTrack track in animationTracks)
            {
                track.PrepareForSerialization();
            }
        }

        /// <summary>
        /// Each cloned track goes through AddTrack, so a clone with a null animatable or a repeated
        /// animatable is dropped. The work area bounds are copied after the constructor has set
        /// them to the full duration.
        /// </summary>
        public BotAnimationClip Duplicate(bool addCopyToName)
        {
            string newName = this.name;
            if (addCopyToName)
            {
                newName += " copy";
            }
            BotAnimationClip newClip = new BotAnimationClip(this.FPS, this.durationInFrames, newName);

            foreach (BotAnimationTrack track in animationTracks)
            {
                newClip.AddTrack(track.CreateClone(newClip));
            }

            foreach (AnimationMarker marker in this.markers)
            {
                newClip.markers.Add(marker.Clone());
            }

            newClip.workAreaStart = workAreaStart;
            newClip.workAreaEnd = workAreaEnd;
            return newClip;
        }

        #region Tracks

        /// <summary>
        /// Returns false and leaves the list unchanged when the track has no animatable, or when
        /// another track already holds the same animatable object (interface == compares
        /// references). This keeps at most one track per animatable.
        /// </summary>
        public bool AddTrack(BotAnimationTrack track)
        {
            if (track.animatable == null)
                return false;

            foreach (BotAnimationTrack botAnimationTrack in animationTracks)
            {
                if (botAnimationTrack.animatable == track.animatable)
                {
                    return false;
                }
            }
            animationTracks.Add(track);
            SetCacheCurvesDirty();
            return true;
        }

        /// <summary>
        /// Tracks not in this clip are skipped, and the cache is flagged dirty even when nothing
        /// was removed.
        /// </summary>
        public void RemoveTracks(List<BotAnimationTrack> tracks)
        {
            foreach (BotAnimationTrack track in tracks)
            {
                if (animationTracks.Contains(track))
                {
                    animationTracks.Remove(track);
                }
            }
            SetCacheCurvesDirty();
        }

        /// <summary>
        /// Each track is removed and reinserted in dictionary enumeration order, so later moves
        /// shift tracks moved earlier, and an index past the end appends. Example: with A,B,C and
        /// {A→5}, removing A leaves 2 tracks, 5 clamps to 2, and the result is B,C,A.
        /// </summary>
        public void ChangeTrackIndexes(Dictionary<BotAnimationTrack, int> tracksToDesiredIndex)
        {
            foreach (var trackIndexPair in tracksToDesiredIndex)
            {
                if (animationTracks.Contains(trackIndexPair.Key))
                {
                    animationTracks.Remove(trackIndexPair.Key);

                    int desiredPosition = trackIndexPair.Value;
                    if (desiredPosition > animationTracks.Count)
                    {
                        desiredPosition = animationTracks.Count;
                    }
                    animationTracks.Insert(desiredPosition, trackIndexPair.Key);
                }
               
            }
            // The UI is told to rebuild track colors after reordering; the curve cache is not
            // flagged dirty here.
            EventsManager.Instance.SendEvent(new UIEvent_RebuildAnimationTrackColors());
        }

        /// <summary>
        /// Returns the first track holding the same animatable object, or null.
        /// </summary>
        public BotAnimationTrack GetAnimationTrackForAnimatable(IAnimatable animatable)
        {
            if (animatable == null)
                return null;

            foreach (BotAnimationTrack botAnimationTrack in animationTracks)
            {
                if (botAnimationTrack.animatable != null && botAnimationTrack.animatable == animatable)
                    return botAnimationTrack;
            }
            return null;
        }


        [Obsolete("moving to ms", true)]
        public List<IAnimatableDriverTarget> GetTargetsForPlaytime(float playTime)
        {
            return null;
        }

        /// <summary>
        /// Only valid tracks contribute, and tracks with no target at that time are left out, so
        /// the list can be shorter than the track count or empty.
        /// </summary>
        public List<IAnimatableDriverTarget> GetTargetsForPlaytime(long playTimeInMS)
        {
            List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>();

            foreach (BotAnimationTrack animationTrack in GetValidTracks())
            {
                IAnimatableDriverTarget target = animationTrack.GetDriverTarget(playTimeInMS);
                if (target != null)
                    targets.Add(target);
            }
            return targets;
        }

        /// <summary>
        /// The invalid set is computed once per call, and the result keeps the order of
        /// animationTracks.
        /// </summary>
        public List<BotAnimationTrack> GetValidTracks()
        {
            List<BotAnimationTrack> validTracks = new List<BotAnimationTrack>();

            List<BotAnimationTrack> invalidTracks = GetInvalidAnimationTracks();

            foreach (var track in animationTracks)
            {
                if (!invalidTracks.Contains(track))
                    validTracks.Add(track);
            }

            return validTracks;
        }

        /// <summary>
        /// Tracks with a null animatable are added after the obscured ones, and any track already
        /// listed is skipped, so the result holds no duplicates.
        /// </summary>
        public List<BotAnimationTrack> GetInvalidAnimationTracks()
        {
            List<BotAnimationTrack> invalidTracks = new List<BotAnimationTrack>();

            //check for obscured
            invalidTracks.AddRange(GetObscuredAnimationTracks());


            //check for an animatable that doesn't drive anything 
            foreach (BotAnimationTrack track in animationTracks)
            {
                if (track.animatable == null && !invalidTracks.Contains(track))
                {
                    invalidTracks.Add(track);
                }
            }

            return invalidTracks;
        }

        /// <summary>
        /// Works in two passes. Pass one marks a track obscured when its animatable is among
        /// another track's sub animatables but not among that track's siblings, e.g. a sub servo
        /// whose parent assembly also has a track. Pass two maps the obscured animatables reported
        /// by ObscuredAnimatableUtility back to their tracks. Tracks with a null animatable are
        /// skipped in both passes and never appear here.
        /// </summary>
        public List<BotAnimationTrack> GetObscuredAnimationTracks()
        {
            List<BotAnimationTrack> obscuredTracks = new List<BotAnimationTrack>();

            //find all tracks that are "downstream" of another animatable track's animatable
            //e.g. sub servos of a utility assembly 
            foreach (BotAnimationTrack activeCandidateTrack in animationTracks)
            {
                if (activeCandidateTrack.animatable != null)
                {
                    List<IAnimatable> subAnimatables = activeCandidateTrack.animatable.GetAnimatableDriver().GetAllSubAnimatables(true, true);
                    List<IAnimatable> siblingAnimatables = activeCandidateTrack.animatable.GetAnimatableDriver().GetAllSiblingAnimatables();

                    foreach (BotAnimationTrack downstreamTrack in animationTracks)
                    {
                        //is not a sub animatable 
                        if (downstreamTrack.animatable != null
                            && downstreamTrack != activeCandidateTrack
                            && !siblingAnimatables.Contains(downstreamTrack.animatable)
                            && subAnimatables.Contains(downstreamTrack.animatable)
                            && !obscuredTracks.Contains(downstreamTrack)
                            )
                        {
                            obscuredTracks.Add(downstreamTrack);
                        }
                    }
                }
            }


            //check for obscured 
            List<IAnimatable> allAnimatables = new List<IAnimatable>();
            foreach (var animationTrack in animationTracks)
            {
                if (animationTrack.animatable != null)
                {
                    allAnimatables.Add(animationTrack.animatable);
                }
            }

            //find all obscured animatables
            var preservedAndObscuredAnimatables = ObscuredAnimatableUtility.GetPreservedAnimatablesAndSiblingObscured(allAnimatables);
            // Item2 of the tuple holds the obscured animatables; Item1 is not used here.
            List<IAnimatable> obscuredAnimatables = preservedAndObscuredAnimatables.Item2;

            foreach (var obscuredAnimatable in obscuredAnimatables)
            {
                BotAnimationTrack track = GetAnimationTrackForAnimatable(obscuredAnimatable);
                if (track != null && !obscuredTracks.Contains(track))
                {
                    obscuredTracks.Add(track);
                }
            }

            return obscuredTracks;
        }

        /// <summary>
        /// Considers only animatables that currently have a track in this clip, and returns null
        /// when the argument is null.
        /// </summary>
        public IAnimatable GetAnimatableThatObscuresAnimatable(IAnimatable animatable)
        {
            if (animatable == null) 
                return null;

            List<IAnimatable> allAnimatables = new List<IAnimatable>();
            foreach (var animationTrack in animationTracks)
            {
                if (animationTrack.animatable != null)
                {
                    allAnimatables.Add(animationTrack.animatable);
                }
            }
            return ObscuredAnimatableUtility.GetAnimatableThatObscuresAnimatable(animatable, allAnimatables);
        }


        #endregion




        /// <summary>
        /// Includes keyframes from invalid tracks as well, unlike GetAllCurvesSync, which reads
        /// only valid tracks.
        /// </summary>
        public List<BotKeyframe> GetAllKeyframes()
        {
            List<BotKeyframe> keyframes = new List<BotKeyframe>();
            foreach (BotAnimationTrack animationTrack in animationTracks)
            {
                keyframes.AddRange(animationTrack.GetAllKeyframes());
            }
            return keyframes;
        }

        /// <summary>
        /// Returns the cached curves only when caching is on and the cache reports Complete.
        /// Otherwise it builds them on the calling thread from the valid tracks, with no
        /// cancellation.
        /// </summary>
        public List<IMovementCurve> GetAllCurvesSync()
        {
            if (ShouldCache() && CacheIsReady())
            {
                return cachedCurves.GetCachedCurves();
            }
            else
            {
                List<IMovementCurve> curves = new List<IMovementCurve>();
                foreach (BotAnimationTrack animationTrack in GetValidTracks())
                {
                    curves.AddRange(animationTrack.GetAllCurves(CancellationToken.None, null));
                }
                return curves;
            }
        }

        #region Curve Caching 


        /// <summary>
        /// Turning caching on creates the cache once and flags it dirty, so the next
        /// UpdateCacheCurves starts a fill. Turning it off stops the cache and resets both flags,
        /// so a later enable starts fresh. Repeating the current setting does nothing.
        /// </summary>
        public void SetCacheCurves(bool shouldCache)
        {
            if (shouldCache)
            {
                if (cachedCurves == null)
                {
                    cachedCurves = new BotAnimationClipCurveCache(this);
                    SetCacheCurvesDirty();
                }
            }
            else
            {
                if (cachedCurves != null)
                {
                    cachedCurves.Stop();
                    cachedCurves = null;
                    cacheDirty = false;
                    cacheCompleted = false;
                }
            }
        }

        public bool ShouldCache()
        {
            return cachedCurves != null;
        }

        public bool CacheIsReady()
        {
            return cachedCurves != null && cachedCurves.Complete;
        }

        /// <summary>
        /// With caching off this does nothing, so edits made during that time are not remembered.
        /// </summary>
        public void SetCacheCurvesDirty()
        {
            if (cachedCurves != null)
            {
                cacheDirty = true;
            }
        }

        /// <summary>
        /// Meant to be polled. A pending dirty flag is passed to the cache along with a began
        /// event. A later call that finds the cache Complete sends the completed event, once per
        /// fill. If the cache is already complete in the same call, both events go out together.
        /// </summary>
        public void UpdateCacheCurves()
        {
            if (cachedCurves != null)
            {
                if (cacheDirty)
                {
                    cachedCurves.MarkDirty();
                    EventsManager.Instance.SendEvent(new UIEvent_PrecacheCurvesBegan(this));
                    cacheDirty = false;
                    cacheCompleted = false;
                }

                if (!cacheCompleted && CacheIsReady())
                {
                    EventsManager.Instance.SendEvent(new UIEvent_PrecacheCurvesCompleted(this));
                    cacheCompleted = true;
                }

            }
        }

        /// <summary>
        /// Returns 0 when caching is off.
        /// </summary>
        public float GetPrecacheProgress()
        {
            if (cachedCurves != null)
            {
                return cachedCurves.preCacheProgress;
            }
            return 0;
        }

        #endregion


        /// <summary>
        /// Groups keyframes by their own animationTrack reference and keeps input order within each
        /// group. The tracks found need not belong to this clip.
        /// </summary>
        public Dictionary<BotAnimationTrack, List<BotKeyframe>> GetTracksForKeyframes(List<BotKeyframe> keyframes)
        {
            Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKeyframes = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();

            foreach (BotKeyframe keyframe in keyframes)
            {
                BotAnimationTrack track = keyframe.animationTrack;

                if (tracksToKeyframes.ContainsKey(track))
                {
                    tracksToKeyframes[track].Add(keyframe);
                }
                else
                {
                    List<BotKeyframe> trackKeyframes = new List<BotKeyframe> { keyframe };
                    tracksToKeyframes[track] = trackKeyframes;
                }
            }


            return tracksToKeyframes;
        }

        /// <summary>
        /// Filters by runtime type, so subclasses of T also match. With validOnly it draws from
        /// GetValidTracks, otherwise from every track, in track order.
        /// </summary>
        public List<BotAnimationTrack> GetTracks<T>(bool validOnly) where T : BotAnimationTrack
        {
            List<BotAnimationTrack> tracks = new List<BotAnimationTrack>();

            foreach (BotAnimationTrack track in validOnly? GetValidTracks() : animationTracks)
            {
                if (track is T)
                {
                    tracks.Add(track);
                }
            }

            return tracks;
        }



        /// <summary>
        /// Changes the duration and cleans up the clip 
        /// </summary>
        /// <returns>a list of removed keyframes, if any</returns>
        public List<BotKeyframe> ChangeDuration(int durationInFrames)
        {
            // Caps the duration at 14400 times FPS frames, e.g. 432000 frames at 30 FPS.
            if (durationInFrames > 14400 * FPS)
                durationInFrames = 14400 * FPS;
            
            List<BotKeyframe> removedKeyframes = new List<BotKeyframe>();
            // Keyframes past the new end are trimmed before the duration is stored, and every
            // removed keyframe is returned to the caller.
            foreach (BotAnimationTrack track in animationTracks)
            {
                removedKeyframes.AddRange(track.TrimKeyframesAfterFrame(durationInFrames));
            }

            this.durationInFrames = durationInFrames;
            foreach (var track in animationTracks)
            {
                // Lookups are rebuilt only after durationInFrames holds the new value.
                track.RebuildKeyframeLookup(true);
            }

            // The work area and the record area are clamped to the new duration.
            if (workAreaEnd > durationInFrames)
            {
                workAreaEnd = durationInFrames;
            }
            // When the end lands on or before the start, the start moves to one frame before the
            // end, but never below 0. Example: with duration 50, a work area of 60..100 becomes
            // 49..50.
            if (workAreaStart >= workAreaEnd)
            {
                workAreaStart = Math.Max(0, workAreaEnd - 1);
            }
            if (recordAreaEnd > durationInFrames)
            {
                recordAreaEnd = durationInFrames;
            }
            if (recordAreaStart >= recordAreaEnd)
            {
                recordAreaStart = Math.Max(0, recordAreaEnd - 1);
            }
            SetCacheCurvesDirty();
            return removedKeyframes;
        }



        /// <summary>
        /// Runs after loading. It rebuilds keyframe lookups and caches auto bezier data for
        /// movement keyframes. It then repairs the areas in order: the work area inside the
        /// duration and at least one frame wide, then the record area inside the work area and at
        /// least one frame wide.
        /// </summary>
        internal void InitAsRestored()
        {
            //recalc the keyframe lookup after a migration from JSON

            foreach (var track in animationTracks)
            {
                track.RebuildKeyframeLookup(false);

                foreach (var keyframe in track.GetAllKeyframes())
                {
                    if (keyframe is MovementKeyframe)
                    {
                        (keyframe as MovementKeyframe).CacheDesiredXForAutoBezier();
                    }
                }
            }

            //account for 0,0 work area for legacy clips  
            if (workAreaStart == 0 && workAreaEnd == 0)
            {
                workAreaEnd = durationInFrames;
            }

            // This can briefly go negative when workAreaEnd is 0. The next check clamps it to 0,
            // and the one after restores a one-frame width.
            if (workAreaStart >= workAreaEnd)
            {
                workAreaStart = workAreaEnd - 1;
            }
            if (workAreaStart < 0) 
                workAreaStart = 0;
            if (workAreaEnd > durationInFrames)
                workAreaEnd = durationInFrames;
            if (workAreaEnd <= workAreaStart)
            {
                workAreaEnd = workAreaStart + 1;
            }

            //account for 0,0 record area for legacy clips  
            if (recordAreaStart  <  workAreaStart)
            {
                recordAreaStart = workAreaStart;
            }
            if (recordAreaEnd > workAreaEnd)
            {
                recordAreaEnd = workAreaEnd;
            }
            if (recordAreaEnd <= recordAreaStart)
            {
                recordAreaEnd = recordAreaStart + 1;
            }
        }



        /// <summary>
        /// Linear search that returns the first marker sitting exactly on that frame, or null.
        /// </summary>
        public AnimationMarker GetMarkerForFrame(int frame)
        {
            foreach (AnimationMarker marker in markers) 
            {
                if (marker.frame == frame) {
                    return marker;
                }
            }
            return null;
        }


        /// <summary>
        /// Allows at most one marker per frame: it returns null and adds nothing when the frame is
        /// taken. New markers are appended, so the list is not kept in frame order until
        /// SortMarkers runs.
        /// </summary>
        public AnimationMarker AddMarker(int frame)
        {
            if (GetMarkerForFrame(frame) == null) 
            {
                AnimationMarker marker = new AnimationMarker(frame, null);

                markers.Add(marker);
                EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersAdded(new() { marker}));
                return marker;
            }
            return null;
        }

        /// <summary>
        /// Markers already present are skipped, but the event carries the full input list,
        /// including those.
        /// </summary>
        public void RestoreMarkers(List<AnimationMarker> markersToRestore)
        {
            foreach (AnimationMarker marker in markersToRestore)
            {
                if (!markers.Contains(marker))
                {
                    markers.Add(marker);
                }
            }
            EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersAdded(markersToRestore));
        }

        /// <summary>
        /// Every marker passed in is removed from the selection and deregistered, even ones not in
        /// this clip, before the removed event is sent.
        /// </summary>
        public void DeleteMarkers(List<AnimationMarker> markersToDelete)
        {
            List<ISelectable> markersToDeregister = new List<ISelectable>();

            foreach (AnimationMarker marker in markersToDelete)
            {
                if (markers.Contains(marker))
                {
                    markers.Remove(marker);
                }
                markersToDeregister.Add(marker);
            }
            StudioSelectionManager.Instance.AnimationMakerSelectionSet.RemoveFromSelection(markersToDeregister);
            StudioSelectionManager.Instance.AnimationMakerSelectionSet.DeregisterSelectables(markersToDeregister);

            EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersRemoved(markersToDelete));

        }

        /// <summary>
        /// Replaces the list with a new one ordered by frame; OrderBy is stable, so markers on the
        /// same frame keep their relative order.
        /// </summary>
        public void SortMarkers()
        {
            markers = markers.OrderBy(o => o.frame).ToList();
        }



        /// <summary>
        /// Fixes up invalid references, returns true if changes were made 
        /// </summary>
        /// <returns></returns>
        public bool Sanitize(List<IAnimatable> allAnimitables)
        {
            bool madeChanges = false;
            List<BotAnimationTrack> invalidTracks = new List<BotAnimationTrack>();
            foreach (var track in animationTracks)
            {
                if (track.animatable != null)
                {
                    if (!allAnimitables.Contains(track.animatable))
                    {
                        Debug.LogWarning("Sanitize invalid animation track animatable");
                        track.animatable = null;
                        madeChanges = true;
                    }
                }

                if (track.animatable == null && track is MediaAnimationTrack)
                {
                    //media tracks should be removed 
                    invalidTracks.Add(track);
                }

                if (track.Sanitize())
                    madeChanges = true;

            }

            if (invalidTracks.Count > 0)
            {
                Debug.LogWarning("Sanitize invalid animation track animatable");
                madeChanges = true;
                foreach (var track in invalidTracks)
                {
                    animationTracks.Remove(track);
                }
            }

            return madeChanges;
        }
    }
}
