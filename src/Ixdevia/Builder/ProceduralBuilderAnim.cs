/*
 * Plays one animation type across all ProceduralBuilderAnimSubAnim components under a parent
 * object, and reports once every matching one has finished. Play gathers the sub-animations and
 * starts those with the requested type and, if given, group. It counts them down through their
 * completion callbacks. Cancel stops every sub-animation of the type.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using JalveVio.Core.Utility;
using Newtonsoft.Json;
using System;

namespace Ixdevia.Builder
{
    public class ProceduralBuilderAnim
    {

        private GameObject animParent;
        private ProceduralAnimConfigScriptableObject.AnimType animType;
        private Action onComplete;

        public bool started;
        public bool complete;

        /// <summary>
        /// When null, every sub-animation of the type plays; otherwise only those whose group
        /// equals it.
        /// </summary>
        private int? group;

        public ProceduralBuilderAnim(GameObject animParent, ProceduralAnimConfigScriptableObject.AnimType animType, Action onComplete, int? group = null)
        {
            this.animParent = animParent;
            this.animType = animType;
            this.onComplete = onComplete;
            this.group = group;
        }

        public void Play()
        {
            // Replaying an unfinished run cancels it first, so its parts go back to their cached
            // poses.
            if (started && !complete)
            {
                Cancel();
            }
            started = true;
            complete = false;

            List<ProceduralBuilderAnimSubAnim> incomplete = new List<ProceduralBuilderAnimSubAnim>();
            // GetComponentsInChildren without includeInactive finds only active objects, and it
            // includes animParent itself.
            List<ProceduralBuilderAnimSubAnim> subAims = animParent.GetComponentsInChildren<ProceduralBuilderAnimSubAnim>().ToList();
            for (int i = 0; i < subAims.Count; i++)
            {
                ProceduralBuilderAnimSubAnim subAim = subAims[i];
                if (subAim.animType == animType)
                {
                    if (group == null || subAim.group == group.Value)
                    {
                        // Added before Play so the completion callback can find it in the list.
                        incomplete.Add(subAim);
                        // The index and total count come from the full child list, not just the
                        // matches, so stagger delays depend on position among all sub-animations.
                        subAim.Play(i, subAims.Count, (completedSub) =>
                        {
                            // A looping sub-anim reports each loop; only the report that
                            // removes it counts.
                            bool removed = incomplete.Remove(completedSub);

                            if (removed && incomplete.Count == 0)
                            {
                                if (onComplete != null)
                                {
                                    onComplete();
                                }
                                complete = true;
                            }
                        });
                    }
                }
            }

            // With nothing matching, completion is reported at once, inside Play.
            if (incomplete.Count == 0)
            {
                if (onComplete != null)
                {
                    onComplete();
                }
                complete = true;
            }
        }

        public void Cancel()
        {
            List<ProceduralBuilderAnimSubAnim> subAims = animParent.GetComponentsInChildren<ProceduralBuilderAnimSubAnim>().ToList();
            for (int i = 0; i < subAims.Count; i++)
            {
                ProceduralBuilderAnimSubAnim subAim = subAims[i];
                if (subAim.animType == animType)
                {
                    // Cancels every sub-animation of this type, whatever its group.
                    subAim.Cancel();
                }
            }
        }
    }
}
