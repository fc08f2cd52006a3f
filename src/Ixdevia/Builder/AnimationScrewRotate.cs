/*
 * Spins an object about its local Z axis by a number of full turns, driven by a seek value instead
 * of time. CacheStart records the rest rotation. OnEnable builds a one-second manual-update tween,
 * Update seeks it to animatorValue, and OnDisable kills it and restores the rest rotation.
 */
using UnityEngine;
using DG.Tweening;

namespace Ixdevia.Builder
{
    [ExecuteInEditMode]
    public class AnimationScrewRotate : MonoBehaviour, IBuilderProceduralAnimation
    {
        public Vector3 startRot = Vector3.zero;

        /// <summary>
        /// Default turn count; 20 turns add 7200 degrees to startRot.z.
        /// </summary>
        private const float ROTATIONS = 20;
        public float rotationsOverride;
        public bool useRotationsOverride;

        [SerializeField]
        private bool startCached;

        public float animatorValue;

        private Tweener rotationTweener;

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public ProceduralBuilderAnimationSequencer.SequenceType SequenceType => ProceduralBuilderAnimationSequencer.SequenceType.Screw;

        private void OnEnable()
        {
            if (!startCached)
                return;

            float rotations = useRotationsOverride ? rotationsOverride : ROTATIONS;

            Vector3 targetRotation = startRot;
            targetRotation.z += rotations * 360;
            // FastBeyond360 keeps the full multi-turn angle instead of taking the shortest path.
            rotationTweener = transform.DOLocalRotate(targetRotation, 1, RotateMode.FastBeyond360);
            rotationTweener.SetUpdate(UpdateType.Manual);
            rotationTweener.SetEase(Ease.InOutQuad);

        }

        private void OnDisable()
        {
            rotationTweener.Kill();
            rotationTweener = null;
            transform.localRotation = Quaternion.Euler(startRot);
        }

        public void Update()
        {
            if (!startCached)
                return;
            // Seconds into a 1-second tween, so an animatorValue of 0.5 is the midpoint of the
            // InOutQuad spin.
            rotationTweener.Goto(animatorValue);
        }

        public void SetPosition(float position)
        {
            animatorValue = position;
        }

        [ContextMenu("Cache Start")]
        public void CacheStart()
        {
            startRot = transform.localRotation.eulerAngles;
            startCached = true;
        }
    }
}
