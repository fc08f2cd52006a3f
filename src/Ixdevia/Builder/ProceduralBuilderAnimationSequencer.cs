/*
 * Drives a set of procedural animations found under this object from one position clamped to 0..1.
 * The list is gathered lazily on first use, inactive children included, and each kept animation
 * caches its start state at that moment. With filterBySequenceType on, only animations whose
 * SequenceType equals sequenceType are kept.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixdevia.Builder
{
    /// <summary>
    /// Drives the procedural animations (IBuilderProceduralAnimation) below it from one position,
    /// 0 at the start of the sequence and 1 at its end. With a sequence type set, only animations of
    /// that type follow.
    /// </summary>
    public class ProceduralBuilderAnimationSequencer : MonoBehaviour
    {
        public enum SequenceType
        {
            Assemble,
            Bounce,
            Screw
        }

        public bool filterBySequenceType;
        public SequenceType sequenceType;

        [Range(0, 1)]
        public float position;

        private List<IBuilderProceduralAnimation> animations;

        private List<IBuilderProceduralAnimation> Animations
        {
            get
            {
                // Built once; changing the filter, the sequence type or the children after first
                // use does not change the list.
                if (animations == null)
                {
                    animations = new List<IBuilderProceduralAnimation>();
                    foreach (var animation in GetComponentsInChildren<IBuilderProceduralAnimation>(true))
                    {
                        if (!filterBySequenceType || animation.SequenceType == sequenceType)
                        {
                            // Runs once per animation when the list is gathered, before any
                            // SetPosition.
                            animation.CacheStart();
                            animations.Add(animation);
                        }
                    }
                }
                return animations;
            }
        }

        public void SetPosition(float newPosition)
        {
            // Example: 1.4 is stored and applied as 1.
            position = Mathf.Clamp01(newPosition);
            foreach (var animation in Animations)
            {
                // Disabled animations stay where they are and ignore the position.
                if (animation.Enabled)
                {
                    animation.SetPosition(position);
                }
            }
        }

        public void SetAnimationsEnabled(bool enabled)
        {
            foreach (var animation in Animations)
            {
                // Only sets the flag; newly enabled animations move on the next SetPosition.
                animation.Enabled = enabled;
            }
        }
    }
}
