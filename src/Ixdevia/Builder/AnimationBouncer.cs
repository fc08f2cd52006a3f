/*
 * Drives a one-second tween along one axis from a cached start position, scrubbed by a value
 * instead of by time. CacheStart must run first to record startPos, and it also caches any linked
 * screw rotation. OnEnable then builds a manual-update DOTween sequence, Update seeks it to
 * animatorValue each frame, and OnDisable kills it and puts the object back. SetPosition is how
 * callers set the value, and it passes the same value to the optional AnimationScrewRotate so both
 * move together. Enabling or disabling this component turns that rotation on or off too.
 */
using UnityEngine;
using DG.Tweening;

namespace Ixdevia.Builder
{
    [ExecuteInEditMode]
    public class AnimationBouncer : MonoBehaviour, IBuilderProceduralAnimation
    {
        public enum Axis
        {
            X,
            Y,
            Z,
        }

        /// <summary>
        /// When true, positions are read and tweened in local space; otherwise they are in world
        /// space.
        /// </summary>
        public bool local = true;

        public bool positive = true;

        /// <summary>
        /// Default offset along the axis, in the units of the chosen space, used when no override
        /// is set.
        /// </summary>
        private const float STRENGTH = 1;

        public float strengthOverride;
        public bool useStrenghtOverride;

        public Axis axis = Axis.Y;
        public Ease bounceEase = Ease.OutBounce;
        public Ease assembleEase = Ease.InOutQuad;
        public Vector3 startPos = Vector3.zero;

        /// <summary>
        /// Built in OnEnable with manual updates, so it moves only when Update calls Goto; null
        /// after OnDisable.
        /// </summary>
        private Sequence tweenSequence;

        /// <summary>
        /// Seek position in seconds. Every sequence built here lasts 1 second in total, so 0 is the
        /// first pose and 1 the last.
        /// </summary>
        public float animatorValue;

        /// <summary>
        /// Serialized so the cached start survives reloads; while false, OnEnable and Update do
        /// nothing.
        /// </summary>
        [SerializeField]
        private bool startCached;


        public AnimationScrewRotate screwRotate;

        public ProceduralBuilderAnimationSequencer.SequenceType SequenceType => sequenceType;

        public ProceduralBuilderAnimationSequencer.SequenceType sequenceType;

        public bool inOutBounce;

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }


        private void OnEnable()
        {
            if (!startCached)
                return;

            Vector3 targetLocation = startPos;
            // Example: with no override, inOutBounce off and positive true, the offset is +1. With
            // inOutBounce on it is +0.25. Setting positive to false makes either offset negative.
            float strength = useStrenghtOverride ? strengthOverride : STRENGTH; 
            if(inOutBounce && !useStrenghtOverride)
            {
                strength = STRENGTH * 0.25f;
            }
            if (!positive)
            {
                strength *= -1;
            }

            switch (axis)
            {
                case Axis.X:
                    targetLocation.x += strength;
                    break;
                case Axis.Y:
                    targetLocation.y += strength;
                    break;
                case Axis.Z:
                    targetLocation.z += strength;
                    break;
            }
            
            Vector3 startLocation;
            Vector3 endLocation;

            // A plain Bounce starts displaced and falls back onto startPos with bounceEase. Every
            // other case starts at startPos and moves out to the offset.
            if (this.sequenceType == ProceduralBuilderAnimationSequencer.SequenceType.Bounce && !inOutBounce)
            {
                startLocation = targetLocation;
                endLocation = startPos;
            }
            else
            {
                startLocation = startPos;
                endLocation = targetLocation;
            }

            tweenSequence = DOTween.Sequence();
            if (local)
            {
                // The object snaps to the first pose now, so it is already right before the first
                // Goto.
                transform.localPosition = startLocation;
                // In-and-out mode splits the second into 0.5s out with assembleEase and 0.5s back
                // with bounceEase, ending where it began.
                if (inOutBounce)
                {
                    tweenSequence.Append(transform.DOLocalMove(endLocation, 0.5f).SetEase(assembleEase));
                    tweenSequence.Append(transform.DOLocalMove(startLocation, 0.5f).SetEase(bounceEase));
                } 
                else
                {
                    tweenSequence.Append(transform.DOLocalMove(endLocation, 1f).SetEase(this.sequenceType == ProceduralBuilderAnimationSequencer.SequenceType.Bounce ? bounceEase : assembleEase));
                }
            }
            else
            {
                transform.position = startLocation;
                if (inOutBounce)
                {
                    tweenSequence.Append(transform.DOMove(endLocation, 0.5f).SetEase(assembleEase));
                    tweenSequence.Append(transform.DOMove(startLocation, 0.5f).SetEase(bounceEase));
                }
                else
                {
                    tweenSequence.Append(transform.DOMove(endLocation, 1f).SetEase(this.sequenceType == ProceduralBuilderAnimationSequencer.SequenceType.Bounce ? bounceEase : assembleEase));
                }
            }
            // Manual update stops DOTween's own clock from advancing the sequence; only Goto in
            // Update moves it.
            tweenSequence.SetUpdate(UpdateType.Manual);

            if (screwRotate != null)
            {
                screwRotate.enabled = true;
            }
        }

        private void OnDisable()
        {
            tweenSequence.Kill();
            tweenSequence = null;
            // Restoring startPos returns the object to its cached rest pose when the animation is
            // switched off.
            if (startCached)
            {
                transform.localPosition = startPos;
            }

            if (screwRotate != null)
            {
                screwRotate.enabled = false;
            }
        }

        public void Update()
        {
            if (!startCached)
                return;

            // Example: in in-and-out mode, an animatorValue of 0.5 lands exactly on the offset
            // peak.
            tweenSequence.Goto(animatorValue);
        }

        /// <summary>
        /// Only stores the value; the object moves on the next Update.
        /// </summary>
        public void SetPosition(float position)
        {
            animatorValue = position;

            if (screwRotate != null)
            {
                screwRotate.SetPosition(animatorValue);
            }
        }

        [ContextMenu("Cache Start")]
        public void CacheStart()
        {
            if (screwRotate != null)
            {
                screwRotate.CacheStart();
            }

            // The space must match local, because OnEnable offsets startPos in that same space.
            startPos = local ? transform.localPosition : transform.position;
            startCached = true;
        }
    }
}
