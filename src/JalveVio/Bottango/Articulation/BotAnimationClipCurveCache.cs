/*
 * Builds a clip's movement curves on a background thread and keeps them for later copies.
 * MarkDirty drops the old result, cancels any running build and starts a thread running
 * CacheCurves, which reports progress and stores the list only if its token was not cancelled.
 * GetCachedCurves hands out clones of the stored curves plus fresh clones from media tracks, which
 * are never cached. After Stop, MarkDirty only clears the result and starts no new build.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public class BotAnimationClipCurveCache
    {
        BotAnimationClip clip;
        List<IMovementCurve> cachedCurves;

        Thread cacheThread;
        CancellationTokenSource cancelTokeSource;

        /// <summary>
        /// Set by Stop and never cleared, so this instance cannot rebuild afterwards.
        /// </summary>
        bool stopped;


        /// <summary>
        /// Fraction from 0 to 1 of the dimensional-track keyframes processed by the current build,
        /// written from the worker thread.
        /// </summary>
        public float preCacheProgress { get; private set; }

        public BotAnimationClipCurveCache(BotAnimationClip clip)
        {
            this.clip = clip;

        }

        public void MarkDirty()
        {
            cachedCurves = null;

            if (cancelTokeSource != null)
            {
                cancelTokeSource.Cancel();
            }
            if(stopped)
            {
                return;
            }

            // Each build gets its own token, so an older, cancelled thread still sees its own
            // cancellation after a new source replaces it.
            cancelTokeSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancelTokeSource.Token;

            cacheThread = new Thread(() => { CacheCurves(cancellationToken); });

            cacheThread.Start();
        }

        public bool Complete { get { return cachedCurves != null; } }

        public List<IMovementCurve> GetCachedCurves()
        {
            if(cachedCurves != null)
            {
                List<IMovementCurve> collectedCurves = new List<IMovementCurve>();

                foreach(IMovementCurve curve in cachedCurves)
                {
                    collectedCurves.Add(curve.Clone());
                }

                // CacheCurves skips media tracks, so their curves are built here on every call,
                // with no token and no progress callback.
                foreach (BotAnimationTrack baseTrack in clip.GetValidTracks())
                {
                    if (baseTrack is MediaAnimationTrack)
                    {
                        foreach (IMovementCurve mediaCurve in baseTrack.GetAllCurves(CancellationToken.None, null))
                        {
                            collectedCurves.Add(mediaCurve.Clone());
                        }
                    }
                }

                return collectedCurves;
            }
            else
            {
                Debug.LogWarning("Attempting to get cached curves from an incomplete cache");
                // Returns null while a build is running or after Stop; check Complete first.
                return null;
            }
        }

        public void Stop()
        {
            cachedCurves = null;
            if (cancelTokeSource != null)
            {
                cancelTokeSource.Cancel();
            }
            cancelTokeSource = null;
            cacheThread = null;
            stopped = true;
        }

        void CacheCurves(CancellationToken cancellationToken)
        {
            preCacheProgress = 0;
            // Only dimensional tracks count toward the total, matching the tracks that get the
            // progress callback below.
            int numKeyframes = 0;
            foreach (var baseTrack in clip.GetValidTracks())
            {
                if (baseTrack is DimensionalAnimationTrack)
                {
                    numKeyframes += baseTrack.GetKeyframeCount();
                }
            }

            int keyframeProgress = 0;
            Action completeKeyframeAction = () => 
            {
                keyframeProgress++;
                // With no keyframes, progress stays 0. The clamp holds progress at 1 if callbacks
                // outnumber the counted keyframes: 12 calls over 10 keyframes would give 1.2.
                if (numKeyframes > 0)
                {
                    preCacheProgress = (float)keyframeProgress / (float)numKeyframes;
                    if (preCacheProgress > 1)
                    {
                        preCacheProgress = 1;
                    }
                }
            };

            List<IMovementCurve> curves = new List<IMovementCurve>();
            foreach (BotAnimationTrack baseTrack in clip.GetValidTracks())
            {
                if (!(baseTrack is MediaAnimationTrack))
                {
                    Action action = null;
                    if(baseTrack is DimensionalAnimationTrack)
                    {
                        action = completeKeyframeAction;
                    }


                    curves.AddRange(baseTrack.GetAllCurves(cancellationToken, action));
                    // A cancelled build returns without storing anything, so a stale list never
                    // replaces the result of a newer build.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                }
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            cachedCurves = curves;
        }
    }
}
