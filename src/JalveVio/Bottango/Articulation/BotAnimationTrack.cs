using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Base for every timeline track. Keyframes live in a frame-indexed array with one slot per
    /// frame from 0 to durationInFrames inclusive, so each frame holds at most one keyframe and
    /// neighbour searches are linear scans over slots.
    /// </summary>
    [Serializable]
    public abstract class BotAnimationTrack : ISelectable
    {
        /// <summary>The animatble assigned to this animation track</summary>
        public IAnimatable animatable;

        /// <summary>The animation clip that owns this track</summary>
        public BotAnimationClip parentClip;

        /// <summary>
        /// Whether this track has been explicitly marked as not graphable
        /// </summary>
        [JsonProperty]
        protected bool ungraphableOverried = false;
        /// <summary>
        /// Used to control when the autobezier anchors are re-calculated
        /// </summary>
        [JsonIgnore]
        public bool supressRecacheAutoX = false;
        /// <summary>
        /// A collection of the keyframes for this animation track, used for serialization
        /// and to build the keyframe lookup
        /// </summary>
        [JsonProperty]
        private List<BotKeyframe> keyframes = new List<BotKeyframe>();

        /// <summary>
        /// A collection of the animation markers for this clip sorted by frame
        /// </summary>
        public List<AnimationMarker> markers = new List<AnimationMarker>();

        /// <summary>
        /// Backing private variable for the public KeyframeLookup variable to allow
        /// quickly looking up keyframes by Frame for the owning animation clip and
        /// be json serialziable
        /// </summary>
        [JsonIgnore]
        private BotKeyframe[] _keyframeLookup;
        /// <summary>
        /// Built lazily from the serialized keyframe list on first access. Any later change to the
        /// clip's duration needs an explicit rebuild, or indexing past the old length will throw.
        /// </summary>
        [JsonIgnore]
        public BotKeyframe[] KeyframeLookup
        {
            get
            {
                if (_keyframeLookup == null)
                {
                    // Passing false matters here: saving the current state would read
                    // KeyframeLookup again and recurse while the backing array is still null.
                    RebuildKeyframeLookup(saveCurrentLookupState: false);
                }
                return _keyframeLookup;

            }
        }


        /// <summary> Caching the animatable name for save file readability</summary>
        public string cachedAnimatableName = "";

        /// <summary>
        /// Subclasses must return a track bound to the given clip with its own keyframe copies, so
        /// edits to the clone never reach this track.
        /// </summary>
        public abstract BotAnimationTrack CreateClone(BotAnimationClip parentClip);

        /// <summary>
        /// Returns an empty list when nothing needs inserting. Callers read insertedFrame and
        /// neighbour entries from each result and treat any of them as possibly null.
        /// </summary>
        public abstract List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame, int? soloedDimensionalIndex);


        /// <summary>
        /// Constructor required by JSON builder
        /// </summary>
        public BotAnimationTrack()
        {
        }

        /// <summary>
        /// Constructor that sets the animatable and parent clip
        /// </summary>
        /// <param name="animatable"></param>
        /// <param name="parentClip"></param>
        public BotAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip)
        {
            this.animatable = animatable;
            this.parentClip = parentClip;
        }

        /// <summary>
        /// Prepares this track for serialization to save file or copy
        /// </summary>
        public virtual void PrepareForSerialization()
        {
            // The list is rebuilt from the lookup rather than edited in place, so it matches the
            // array exactly. Since each frame slot holds at most one keyframe, no frame is written
            // twice.
            keyframes = new List<BotKeyframe>();
            //avoid dupes
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    keyframes.Add(KeyframeLookup[i]);
                }
            }

        }

        /// <summary>
        /// Returns a list of all keyframes added to this file
        /// </summary>
        /// <returns>A list of keyframes</returns>
        public virtual List<BotKeyframe> GetAllKeyframes()
        {
            List<BotKeyframe> results = new List<BotKeyframe>();
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    results.Add(KeyframeLookup[i]);
                }
            }

            return results;
        }

        /// <summary>
        /// Checks the tracks for out of range keyframes
        /// </summary>
        /// <returns>Whether any out of range keyframe where found and removed</returns>
        public virtual bool Sanitize()
        {
            bool removedKeyframe = false;
            List<BotKeyframe> keyframesToRemove = new List<BotKeyframe>();
            // Works on the serialized list, not the lookup, so it has to run before
            // RebuildKeyframeLookup. A keyframe beyond durationInFrames would otherwise index
            // outside the new array when the lookup is built.
            foreach (BotKeyframe keyframe in keyframes)
            {
                // Frame equal to durationInFrames is kept, because the lookup has durationInFrames
                // + 1 slots.
                if (keyframe.Frame > parentClip.durationInFrames)
                {
                    removedKeyframe = true;
                    keyframesToRemove.Add(keyframe);
                }
            }
            // Removal is deferred to a second loop because removing from the list while the
            // foreach is still iterating it would throw.
            foreach (var keyframeToRemove in keyframesToRemove)
            {
                Debug.LogWarning("Sanitize invalid keyframe out of range");
                keyframes.Remove(keyframeToRemove);
            }
            return removedKeyframe;
        }

        /// <summary>
        /// Gets the animtable driver for this track, delegates the request to the animatable
        /// </summary>
        /// <returns></returns>
        public IAnimatableDriver GetAnimatableDriver()
        {
            if (animatable != null)
            {
                return animatable.GetAnimatableDriver();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The base returns null, so callers that record boundaries (InsertRecordedKeyframes) skip
        /// boundary inserts for tracks that don't override this.
        /// </summary>
        public virtual IAnimatableDriverTarget GetDriverTarget(long playTimeInMS)
        {
            return null;
        }

        /// <summary>
        /// Given a playTime, gets the frame position of the track in reference to the
        /// two keyframes the playTime falls in or close to
        /// </summary>
        /// <param name="playTimeInMS"></param>
        /// <param name="fps"></param>
        /// <returns>A TimeframePosition of the time in this track</returns>
        public TimeframePosition GetTimeframePosition(long playTimeInMS, int fps)
        {
            // Clamped so that times past the end resolve against the last frame instead of falling
            // out of the lookup and returning home.
            if (playTimeInMS > parentClip.DurationInMS)
            {
                playTimeInMS = parentClip.DurationInMS;
            }

            if (GetKeyframeFromExactPlaytime(playTimeInMS) != null)
            {
                return new TimeframePosition(GetKeyframeFromExactPlaytime(playTimeInMS));
            }
            else
            {
                BotKeyframe keyframe1 = GetKeyframeOrEarlier(playTimeInMS);
                BotKeyframe firstKeyframe = GetFirstKeyframe();
                // A time before the first keyframe holds the first keyframe's value. With no
                // keyframes at all, keyframe1 stays null and the result is home.
                if (keyframe1 == null && firstKeyframe != null)
                {
                    keyframe1 = firstKeyframe;
                }

                BotKeyframe keyframe2 = null;
                // This guard is false only when keyframe1 was borrowed from a later time above. In
                // that case no second keyframe is looked up and the first keyframe is held.
                if (keyframe1 != null && playTimeInMS >= keyframe1.Frame.FrameToMS(fps))
                {
                    keyframe2 = GetKeyframeAfterKeyframe(keyframe1);
                }


                if (keyframe1 == null)
                {
                    return new TimeframePosition(TimeframePosition.UseType.UseHome);
                }
                else if (keyframe2 == null)
                {
                    return new TimeframePosition(keyframe1);
                }
                else
                {
                    // Interpolates in frame units. For example, keyframes at frames 10 and 20 with
                    // a play time at frame 15 give 0.5.
                    return new TimeframePosition(
                        Mathf.InverseLerp(keyframe1.Frame, keyframe2.Frame, playTimeInMS.MSToFrame(fps)),
                        keyframe1,
                        keyframe2);
                }
            }

        }

        public virtual void HandlePlayStopped() { }

        public virtual List<IMovementCurve> GetAllCurves(CancellationToken cancellationToken, System.Action onProgress)
        {
            List<IMovementCurve> curvesToReturn = new List<IMovementCurve>();
            // With fewer than two keyframes there is no span to graph, so an empty list is
            // returned.
            if (HasTwoOrMoreKeyframes())
            {
                for (int firstKeyframeIndex = 0; firstKeyframeIndex < KeyframeLookup.Length; firstKeyframeIndex++)
                {
                    if (KeyframeLookup[firstKeyframeIndex] != null)
                    {
                        //check if there is another keyframe to graph movement between, if not, can continue
                        BotKeyframe nextKeyframe = GetKeyframeAfterKeyframe(KeyframeLookup[firstKeyframeIndex]);
                        if (nextKeyframe != null)
                        {
                            curvesToReturn.AddRange(GetMovementCurvesForKeyframes(KeyframeLookup[firstKeyframeIndex], nextKeyframe));
                        }
                        // Progress is reported once per keyframe, including the last one, which
                        // yields no curve.
                        onProgress?.Invoke();

                        // Cancellation is checked only after a keyframe is processed, so curves
                        // gathered so far are still returned.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }
            }
            return curvesToReturn;
        }

        protected virtual List<IMovementCurve> GetMovementCurvesForKeyframes(BotKeyframe keyframe1, BotKeyframe keyframe2)
        {
            return new List<IMovementCurve>();
        }

        /// <summary>
        /// Get the keyframe at the given frame, or null if there is none
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        public BotKeyframe GetKeyframeFromFrame(int frame)
        {
            // No bounds check here: a frame below 0 or above durationInFrames throws.
            return KeyframeLookup[frame];
        }

        public (BotKeyframe before, BotKeyframe after) GetKeyframeNeighbors(BotKeyframe keyframe)
        {
            BotKeyframe beforeNeighbor = GetKeyframeBeforeKeyframe(keyframe);
            BotKeyframe afterNeighbor = GetKeyframeAfterKeyframe(keyframe);

            return (beforeNeighbor, afterNeighbor);
        }

        /// <summary>
        /// Get a keyframe that lands exactly on the given playtime (not frame, but playtime MS)
        /// </summary>
        /// <param name="playTimeInMS"></param>
        /// <returns></returns>
        public BotKeyframe GetKeyframeFromExactPlaytime(long playTimeInMS)
        {
            // The play time is truncated to a frame by MSToFrame, so any time within a keyframe's
            // frame counts as exact.
            int? targetFrame = GetTargetFrameFromPlaytime(playTimeInMS);
            if (targetFrame == null)
            {
                return null;
            }
            else
            {
                return KeyframeLookup[(int)targetFrame];
            }
        }

        /// <summary>
        /// Method to retrieve the frame from a playtime, and perform a minor bounds
        /// checking to avoid a null reference exceptions
        /// </summary>
        /// <param name="playTimeInMS"></param>
        /// <returns>The found frame, or null if the frame is out of bounds</returns>
        private int? GetTargetFrameFromPlaytime(long playTimeInMS)
        {
            int targetFrame = playTimeInMS.MSToFrame(parentClip.FPS);
            if (targetFrame >= KeyframeLookup.Length)
            {
                return null;
            }
            else if (targetFrame < 0)
            {
                return null;
            }
            else
            {
                return targetFrame;
            }
        }

        /// <summary>
        /// Returns a keyframe that either lands on the given playtime (not frame, but playtime MS), OR
        /// a keyframe that comes before, or null if there are no keyframes at or before the playtime
        /// </summary>
        /// <param name="playTimeInMS"></param>
        /// <returns></returns>
        public BotKeyframe GetKeyframeOrEarlier(long playTimeInMS)
        {
            //check for an exact time first, else iterate through all possible keyframes before
            BotKeyframe exakFrame = GetKeyframeFromExactPlaytime(playTimeInMS);
            if (exakFrame != null)
            {
                return exakFrame;
            }
            else
            {
                int? targetFrame = GetTargetFrameFromPlaytime(playTimeInMS);

                // An out-of-range time gives a null frame and the scan starts at 0. Times past the
                // end therefore do not find the last keyframe.
                for (int i = targetFrame ?? 0; i >= 0; i--)
                {
                    if (KeyframeLookup[i] != null)
                    {
                        return KeyframeLookup[i];
                    }
                }

                return null;
            }
        }


        /// <summary>
        /// Returns a keyframe that either lands on the given playtime (not frame, but playtime MS), OR
        /// a keyframe that comes after, or null if there are no keyframes at or after the playtime
        /// </summary>
        /// <param name="playTimeInMS"></param>
        /// <returns></returns>
        public BotKeyframe GetKeyframeOrLater(long playTimeInMS)
        {
            //check for an exact time first, else iterate through all possible keyframes after
            BotKeyframe exactFrame = GetKeyframeFromExactPlaytime(playTimeInMS);
            if (exactFrame != null)
            {
                return exactFrame;
            }
            else
            {
                int? targetFrame = GetTargetFrameFromPlaytime(playTimeInMS);

                // A null frame (time out of range, including times past the end) starts the scan
                // at 0, so the first keyframe in the track is returned.
                for (int i = targetFrame ?? 0; i < KeyframeLookup.Length; i++)
                {
                    if (KeyframeLookup[i] != null)
                    {
                        return KeyframeLookup[i];
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the keyfram that comes directly after the the passed in keyframe, or
        /// null if no keyframe comes after
        /// </summary>
        /// <param name="keyframe"></param>
        /// <returns></returns>
        public BotKeyframe GetKeyframeAfterKeyframe(BotKeyframe keyframe)
        {
            // Starts one past the keyframe's own frame, so the keyframe itself is never returned.
            // If its Frame is out of sync with its slot, the search starts from the stale frame.
            for (int i = keyframe.Frame + 1; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    return KeyframeLookup[i];
                }
            }

            return null;
        }


        /// <summary>
        /// Returns the keyfram that comes directly before the the passed in frame, or
        /// null if no keyframe comes before
        /// </summary>
        /// <param name="targetFrame"></param>
        /// <returns></returns>
        public BotKeyframe GetKeyframeBeforeFrame(int targetFrame)
        {
            // Keyframe "before" a frame is strict only when a keyframe sits on that frame.
            // Otherwise a keyframe at an earlier frame is returned.
            BotKeyframe foundKeyfrmae = GetKeyframeFromFrame(targetFrame);
            if (foundKeyfrmae != null) //if we found the frame exactly, return the keyframe before it
            {
                return GetKeyframeBeforeKeyframe(foundKeyfrmae);
            }
            else //otherwise return the keyframe at or before
            {
                // The frame is converted to milliseconds and back, so this depends on FrameToMS
                // and MSToFrame round-tripping to the same frame.
                return GetKeyframeOrEarlier(targetFrame.FrameToMS(parentClip.FPS));
            }
        }

        /// <summary>
        /// Returns the keyfram that comes directly after the the passed in frame, or
        /// null if no keyframe comes after
        /// </summary>
        /// <param name="targetFrame"></param>
        /// <returns></returns>
        public BotKeyframe GetKeyframeAfterFrame(int targetFrame)
        {
            BotKeyframe foundKeyfrmae = GetKeyframeFromFrame(targetFrame);
            if (foundKeyfrmae != null) //if we found the frame exactly, return the keyframe after it
            {
                return GetKeyframeAfterKeyframe(foundKeyfrmae);
            }
            else //otherwise return the keyframe at or after
            {
                return GetKeyframeOrLater(targetFrame.FrameToMS(parentClip.FPS));
            }
        }



        /// <summary>
        /// Returns wether or not there are any keyframes in this track
        /// </summary>
        /// <returns></returns>
        public bool HasKeyframes()
        {
            return GetFirstKeyframe() != null;
        }

        /// <summary>
        /// Returns the wether or not there are two or more keyframes are in this track, used to determine
        /// if we can graph a curve or not
        /// </summary>
        /// <returns></returns>
        public bool HasTwoOrMoreKeyframes()
        {
            int keyframeCount = 0;
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    keyframeCount++;
                }
                // Stops as soon as a second keyframe is found instead of counting the whole track.
                if (keyframeCount == 2)
                {
                    return true;
                }
            }

            return false;
        }

        public virtual int GetKeyframeCount()
        {
            int keyframeCount = 0;
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    keyframeCount++;
                }
            }

            return keyframeCount;
        }

        /// <summary>
        /// Gets the first keyframe in this track, or null if none are found
        /// </summary>
        /// <returns></returns>
        public BotKeyframe GetFirstKeyframe()
        {
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    return KeyframeLookup[i];
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the first keyframe that comes before a given keyframe, or null
        /// if it is the first keyframe
        /// </summary>
        /// <returns></returns>
        public BotKeyframe GetKeyframeBeforeKeyframe(BotKeyframe keyframe)
        {
            for (int i = keyframe.Frame - 1; i >= 0; i--)
            {
                if (KeyframeLookup[i] != null)
                {
                    return KeyframeLookup[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns wether or not a given keyframe is the first in this track
        /// </summary>
        /// <returns></returns>
        public bool KeyframeIsFirstKeyframe(BotKeyframe keyframe)
        {
            // Compares against the first occupied slot, so a keyframe that is not in this track
            // gives false.
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    return KeyframeLookup[i] == keyframe;
                }
            }
            return false;
        }


        //Returns the last keyframe in this track, or null if none are found
        public BotKeyframe GetLastKeyframe()
        {
            for (int i = KeyframeLookup.Length - 1; i >= 0; i--)
            {
                if (KeyframeLookup[i] != null)
                {
                    return KeyframeLookup[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns wether or not a given keyframe is the last in this track
        /// </summary>
        /// <returns></returns>
        public bool KeyframeIsLastKeyframe(BotKeyframe keyframe)
        {
            for (int i = KeyframeLookup.Length - 1; i >= 0; i--)
            {
                if (KeyframeLookup[i] != null)
                {
                    return KeyframeLookup[i] == keyframe;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the provided keyframes from the 
        /// assciated lookup table
        /// </summary>
        /// <param name="keyframes"></param>
        public void RemoveKeyframes(List<BotKeyframe> keyframes, bool strictReferenceEquality = false)
        {
            // In strict mode, only keyframes whose own slot still holds that same instance are
            // removed. This stops a stale copy from clearing a different keyframe that now
            // occupies its frame.
            if (strictReferenceEquality)
            {
                List<BotKeyframe> filteredKeyframes = new List<BotKeyframe>();
                foreach (var keyframeToFilter in keyframes)
                {
                    if (KeyframeLookup[keyframeToFilter.Frame] == keyframeToFilter)
                    {
                        filteredKeyframes.Add(keyframeToFilter);
                    }
                }
                keyframes = new List<BotKeyframe>();
                keyframes.AddRange(filteredKeyframes);
            }

            foreach (BotKeyframe keyframeToRemove in keyframes)
            {
                // Only the slot is cleared; the keyframe keeps its Frame value so undo can put it
                // back in the same place.
                KeyframeLookup[keyframeToRemove.Frame] = null;
            }

            // Listeners and selection are told about the filtered list only, so they never see
            // keyframes that stayed in the track.
            EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesRemovedFromTrack(this, keyframes));

            List<ISelectable> toDeregister = new List<ISelectable>();
            foreach (var keyframe in keyframes)
            {
                toDeregister.Add(keyframe);
            }
            StudioSelectionManager.Instance.KeyframeSelectionSet.DeregisterSelectables(toDeregister);

            SetCacheDirty();
        }

        /// <summary>
        /// Removes all keyframes with a frame greater than the given frame from this track
        /// </summary>
        /// <param name="lastValidFrame">The last frame that should not be removed</param>
        /// <returns></returns>
        public virtual List<BotKeyframe> TrimKeyframesAfterFrame(int lastValidFrame)
        {
            List<BotKeyframe> keyframesToRemove = new List<BotKeyframe>();

            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    if (i > lastValidFrame)
                    {
                        keyframesToRemove.Add(KeyframeLookup[i]);
                    }
                }
            }
            RemoveKeyframes(keyframesToRemove);
            return keyframesToRemove;
        }

        protected virtual BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
        {
            return null;
        }

        /// <summary>
        /// Adds the given keyframes to the lookup table, replacing the data of existing keyframes
        /// </summary>
        /// <param name="targetKeyframes"></param>
        public void AddKeyframes(List<BotKeyframe> targetKeyframes)
        {
            List<BotKeyframe> modifiedKeyframes = new List<BotKeyframe>();
            List<BotKeyframe> keyframesToAdd = new List<BotKeyframe>();
            foreach (var targetKeyframe in targetKeyframes)
            {
                // A keyframe that lands on an occupied frame does not replace that instance. Its
                // data is copied into the existing keyframe, so references to the existing one
                // stay valid and it is reported as changed, not added.
                var existingKeyframe = GetKeyframeFromFrame(targetKeyframe.Frame);
                if (existingKeyframe != null)
                {
                    existingKeyframe.ReplaceDataFromNewKeyframe(targetKeyframe);
                    modifiedKeyframes.Add(existingKeyframe);
                }
                else
                {
                    keyframesToAdd.Add(targetKeyframe);
                }
            }

            // All new keyframes are placed before any auto-bezier work, so neighbour lookups in
            // the next loop see the whole batch.
            foreach (var keyframeToAdd in keyframesToAdd)
            {
                KeyframeLookup[keyframeToAdd.Frame] = keyframeToAdd;
            }

            // Loops over targetKeyframes, including those merged into an existing keyframe. For
            // those the neighbour lookups use the incoming object's Frame, which matches the
            // existing slot.
            foreach (var keyframeToAdd in targetKeyframes)
            {
                if(keyframeToAdd is MovementKeyframe)
                {
                    var previousKeyframe = GetKeyframeBeforeKeyframe(keyframeToAdd);
                    var nextKeyframe = GetKeyframeAfterKeyframe(keyframeToAdd);

                    bool bothNeighborsExist = previousKeyframe != null && nextKeyframe != null;

                    if(!bothNeighborsExist) //if both don't exist, this data will be generated later
                    {
                        (keyframeToAdd as MovementKeyframe).ReballanceAutoBezier(false);
                    }
                    if (!supressRecacheAutoX)
                    {
                        (keyframeToAdd as MovementKeyframe).CacheDesiredXForAutoBezier();
                    }

                    if (previousKeyframe != null && previousKeyframe is MovementKeyframe)
                    {
                        if (!bothNeighborsExist) //if both don't exist, this data will be generated later
                        {
                            (previousKeyframe as MovementKeyframe).ReballanceAutoBezier(false);
                        }
                        if (!supressRecacheAutoX)
                        {
                            (previousKeyframe as MovementKeyframe).CacheDesiredXForAutoBezier();
                        }
                    }

                    if (nextKeyframe != null && nextKeyframe is MovementKeyframe)
                    {
                        if (!bothNeighborsExist) //if both don't exist, this data will be generated later
                        {
                            (nextKeyframe as MovementKeyframe).ReballanceAutoBezier(false);
                        }
                        if (!supressRecacheAutoX)
                        {
                            (nextKeyframe as MovementKeyframe).CacheDesiredXForAutoBezier();
                        }
                    }
                }
            }


            // Events go out only after the lookup and auto-bezier state are final.
            if (keyframesToAdd.Count > 0)
            {
                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesAddedToTrack(this, keyframesToAdd));
            }
            if (modifiedKeyframes.Count > 0)
            {
                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(this, modifiedKeyframes, false));
            }


            SetCacheDirty();
        }

        /// <summary>
        /// Changes the underlying frame for the keyframe, and updates the keyframe lookup
        /// </summary>
        /// <param name="keyframe"></param>
        /// <param name="newIndex"></param>
        public void MoveKeyframe(BotKeyframe keyframe, int newIndex)
        {
            // The old slot is cleared only if it still holds this keyframe, so moving a keyframe
            // whose slot was already taken over leaves the other keyframe in place.
            if (KeyframeLookup[keyframe.Frame] == keyframe)
            {
                KeyframeLookup[keyframe.Frame] = null;
            }
            // Whatever sat at newIndex is overwritten without an event or deselection. Callers
            // must clear or handle that slot first.
            KeyframeLookup[newIndex] = keyframe;
            // DirectSetFrame clamps negatives to 0, but the array write above has already used
            // newIndex, so a negative index throws before the clamp is reached.
            keyframe.DirectSetFrame(newIndex);

            SetCacheDirty();
        }


        /// <summary>
        /// Rebuilds the keyframe lookup array to reflect the keyframes currently in the
        /// keyframe list, optionally saving the current lookup state into the list first
        /// </summary>
        public virtual void RebuildKeyframeLookup(bool saveCurrentLookupState)
        {
            if (saveCurrentLookupState) PrepareForSerialization();

            // Sized from the clip's current duration. Keyframes beyond it must be removed first
            // (Sanitize or TrimKeyframesAfterFrame), or this write throws.
            _keyframeLookup = new BotKeyframe[parentClip.durationInFrames + 1];
            foreach (var keyframe in keyframes)
            {
                _keyframeLookup[keyframe.Frame] = keyframe;
            }
        }

        /// <summary>
        /// Marks this track as having a dirty cache 
        /// </summary>
        public void SetCacheDirty()
        {
            if (parentClip != null)
            {
                parentClip.SetCacheCurvesDirty();
            }
        }


        /// <summary>
        /// Gets the marker at the given frame (or null if not found)
        /// </summary>
        /// <param name="frame">The frame to look up</param>
        /// <returns>The marker found at the given frame</returns>
        public AnimationMarker GetMarkerForFrame(int frame)
        {
            foreach (var marker in markers)
            {
                if (marker.frame == frame)
                {
                    return marker;
                }
            }
            return null;
        }


        /// <summary>
        /// Adds a new marker to the track at the specified frame.  Creates a new marker object
        /// and sends a UIEvent_AnimationMarkersAdded event
        /// </summary>
        /// <param name="frame">The frame at which to add the marker</param>
        /// <returns>The newly added marker, or null if one already exists at that frame</returns>
        public AnimationMarker AddMarker(int frame)
        {
            if (GetMarkerForFrame(frame) == null)
            {
                AnimationMarker marker = new AnimationMarker(frame, this);
                markers.Add(marker);

                EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersAdded(new List<AnimationMarker>() { marker }));
                return marker;
            }
            return null;
        }

        /// <summary>
        /// Restores the given list of markers to this track, sending a UIEvent_AnimationMarkersAdded event
        /// </summary>
        /// <param name="markersToRestore">The list of markers to restore</param>
        public void RestoreMarkers(List<AnimationMarker> markersToRestore)
        {
            foreach (var markerToRestore in markersToRestore)
            {
                // Contains compares by reference for the marker, so restoring the same instances
                // twice does not duplicate them. The event still lists every requested marker.
                if (!markers.Contains(markerToRestore))
                {
                    markers.Add(markerToRestore);
                }
            }

            EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersAdded(markersToRestore));
        }

        /// <summary>
        /// Deletes the given list of markers from this track, sending a UIEvent_AnimationMarkersRemoved event
        /// </summary>
        /// <param name="markersToDelete">The list of markers to delete</param>
        public void DeleteMarkers(List<AnimationMarker> markersToDelete)
        {
            List<ISelectable> toDeregister = new List<ISelectable>();
            foreach (var markerToDelete in markersToDelete)
            {
                if (markers.Contains(markerToDelete))
                {
                    markers.Remove(markerToDelete);
                }
                toDeregister.Add(markerToDelete);
            }

            StudioSelectionManager.Instance.AnimationMakerSelectionSet.RemoveFromSelection(toDeregister);
            StudioSelectionManager.Instance.AnimationMakerSelectionSet.DeregisterSelectables(toDeregister);

            EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersRemoved(markersToDelete));
        }


        /// <summary>
        /// Sorts the markes by frame
        /// </summary>
        public void SortMarkers()
        {
            // Makes a new list, so anyone holding the old markers list reference keeps the
            // unsorted version.
            markers = markers.OrderBy(o => o.frame).ToList();
        }

        public virtual bool IsGraphable()
        {
            if(parentClip.GetInvalidAnimationTracks().Contains(this))
            {
                return false;
            }
            return !ungraphableOverried;
        }

        /// <summary>
        /// Merges a recorded take into frames recordingStartFrame through recordingEndFrame. It
        /// returns undo states in the order: removals, additions, then the data replacements on
        /// existing keyframes.
        /// </summary>
        public virtual MultipleCommandWrapper InsertRecordedKeyframes(int recordingStartFrame, int recordingEndFrame, List<BotKeyframe> keyframesFromRecording)
        {
            Dictionary<BotAnimationTrack, List<BotKeyframe>> targets = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
            targets.Add(this, new List<BotKeyframe>());

            List<KeyframeInsertionNeighbor> neighborsToModifyAutoBezier = new List<KeyframeInsertionNeighbor>();

            IAnimatableDriverTarget lastRecordedTarget = null;
            IAnimatableDriverTarget nextRecordedTarget = null;
            // The values just outside the range are sampled before anything is removed or added,
            // because the later edits change what GetDriverTarget returns there.
            if (GetKeyframeCount() > 0)
            {
                //save out the before and after keyframes that exist, so that when they are added
                //inbetween, we make sure all the curves that used to dependent on them remain
                if (recordingStartFrame > 0)
                {
                    lastRecordedTarget = GetDriverTarget(((recordingStartFrame - 1).FrameToMS(parentClip.FPS)));
                }
                // The end boundary is sampled only when at least one frame exists after
                // recordingEndFrame + 1. The comparison is with durationInFrames - 1, so the final
                // frame is never used as a boundary.
                if (recordingEndFrame < parentClip.durationInFrames - 1)
                {
                    nextRecordedTarget = GetDriverTarget((recordingEndFrame + 1).FrameToMS(parentClip.FPS));
                }
            }

            //remove any keyframes inside the recording range that were not set by the recording, becuase
            //they existed before the clip was changed
            List<BotKeyframe> toRemove = new List<BotKeyframe>();
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    var existingKeyframe = KeyframeLookup[i];
                    // Keyframes sharing a frame with the recording are kept here so the data
                    // replacement below can record their old state for undo.
                    if (existingKeyframe.Frame >= recordingStartFrame && existingKeyframe.Frame <= recordingEndFrame)
                    {
                        bool remove = true;
                        foreach (var keyframeFromRecording in keyframesFromRecording)
                        {
                            if(keyframeFromRecording.Frame == existingKeyframe.Frame)
                            {
                                remove = false;
                                break;
                            }
                        }
                        if (remove)
                        {
                            toRemove.Add(existingKeyframe);
                        }
                    }
                }
            }
            RemoveKeyframes(toRemove);
           

            Dictionary<BotAnimationTrack, List<BotKeyframe>> removeTargets = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
            removeTargets.Add(this, toRemove);
            KeyframesRemovedCommandState keyframesRemovedCommandState = new KeyframesRemovedCommandState(removeTargets, new List<KeyframeInsertionNeighbor>(), false);

            //insert the keyframes to edit
            List<ICommandState> commandStates = new List<ICommandState>();
            var toAdd = new List<BotKeyframe>();
            foreach (var keyframeFromRecording in keyframesFromRecording)
            {
                var existingKeyframe = GetKeyframeFromFrame(keyframeFromRecording.Frame);
                if (existingKeyframe != null)
                {
                    commandStates.Add(existingKeyframe.ReplaceDataFromNewKeyframe(keyframeFromRecording));
                }
                else
                {
                    toAdd.Add(keyframeFromRecording);
                }
            }
            MultipleCommandWrapper multipleCommandWrapperToReturn = new MultipleCommandWrapper(commandStates, "edited wrapper");


            // Recorded keyframes on occupied frames were already merged above, so this adds only
            // the new ones. targets still lists every recorded keyframe for the added-keyframes
            // command.
            AddKeyframes(toAdd);
            targets[this].AddRange(keyframesFromRecording);


            //then insert the boundries, so all bezier and weighted curves are rebalanced correctly
            if (lastRecordedTarget != null && recordingStartFrame > 0)
            {
                // Pinning the pre-recording value one frame before the range keeps curves outside
                // the range from bending toward the new data.
                var lastResults = SetKeyframeOrGetAnInsert(lastRecordedTarget, recordingStartFrame - 1, null);
                foreach (var result in lastResults)
                {
                    if (result.insertedFrame != null)
                    {
                        targets[this].Add(result.insertedFrame);
                    }
                    if (result.prevNeighbor != null)
                    {
                        neighborsToModifyAutoBezier.Add(result.prevNeighbor);
                    }
                }
            }
            if (nextRecordedTarget != null && recordingEndFrame < parentClip.durationInFrames - 1)
            {
                var nextResults = SetKeyframeOrGetAnInsert(nextRecordedTarget, recordingEndFrame + 1, null);
                foreach (var result in nextResults)
                {
                    if (result.insertedFrame != null)
                    {
                        targets[this].Add(result.insertedFrame);
                    }
                    if (result.nextNeighbor != null)
                    {
                        neighborsToModifyAutoBezier.Add(result.nextNeighbor);
                    }
                }
            }

            KeyframesAddedCommandState keyframesAddedCommandState = new KeyframesAddedCommandState(targets, neighborsToModifyAutoBezier);
            return new MultipleCommandWrapper(new List<ICommandState>() { keyframesRemovedCommandState, keyframesAddedCommandState, multipleCommandWrapperToReturn }, "record track sub command");

        }

        public virtual void SetUngraphable()
        {
            ungraphableOverried = true;
        }

        public struct TimeframePosition
        {
            public enum UseType
            {
                UseHome,
                UseKey1,
                UseNormalizedPositon
            }

            public UseType useType;
            public BotKeyframe botKeyframe1;
            public BotKeyframe botKeyframe2;
            public float normalizedPosition;


            /// <summary>
            /// The argument is ignored; this constructor always produces UseHome.
            /// </summary>
            public TimeframePosition(UseType useType = UseType.UseHome)
            {
                this.useType = UseType.UseHome;
                normalizedPosition = 0;
                botKeyframe1 = null;
                botKeyframe2 = null;
            }

            public TimeframePosition(BotKeyframe botKeyframe)
            {
                useType = UseType.UseKey1;
                normalizedPosition = 0;
                botKeyframe1 = botKeyframe;
                botKeyframe2 = null;
            }

            public TimeframePosition(float normalizedPosition, BotKeyframe botKeyframe1, BotKeyframe botKeyframe2)
            {
                useType = UseType.UseNormalizedPositon;
                this.normalizedPosition = normalizedPosition;
                this.botKeyframe1 = botKeyframe1;
                this.botKeyframe2 = botKeyframe2;
            }
        }

        public class KeyframeInsertResult
        {
            public BotKeyframe insertedFrame;
            public KeyframeInsertionNeighbor prevNeighbor;
            public KeyframeInsertionNeighbor nextNeighbor;
            public KeyframeInsertResult(BotKeyframe insertedFrame, KeyframeInsertionNeighbor prevNeighbor, KeyframeInsertionNeighbor nextNeighbor)
            {
                this.insertedFrame = insertedFrame;
                this.prevNeighbor = prevNeighbor;
                this.nextNeighbor = nextNeighbor;
            }
        }




    }
}
