/*
 * Animates one part with a DOTween sequence built from its config asset. The sequence has a local
 * move along a direction and an optional spin or rotation and scale-in, all started together after
 * a per-index stagger delay. Play caches the part's local pose before changing it, and Cancel
 * restores position and rotation from that cache and kills the sequence. The completion callback
 * fires once for a one-shot animation, and after each loop pass for a looping one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.Utility;
using Newtonsoft.Json;
using DG.Tweening;
using System;

namespace Ixdevia.Builder
{
    [ExecuteInEditMode]
    public class ProceduralBuilderAnimSubAnim : MonoBehaviour
    {
        /// <summary>
        /// Null until Play and after Cancel.
        /// </summary>
        public Sequence sequence;

        public int group;

        [SerializeField]
        private ProceduralAnimConfigScriptableObject config;
        [SerializeField]
        private bool isScrew;

        [SerializeField]
        private Vector3 moveDirectionOverride = Vector3.zero;
        /// <summary>
        /// Scales config.moveDistance for this part; 1 keeps the configured distance.
        /// </summary>
        [SerializeField]
        private float moveDistanceMultiplier = 1;

        private Vector3 cachedPosition;
        private Vector3 cachedScale;
        private Quaternion cachedRotation;

        public ProceduralAnimConfigScriptableObject.AnimType animType => config.animType;

        private bool playing;

        public void Play(int index, int totalCount, Action<ProceduralBuilderAnimSubAnim> onComplete)
        {
            // Restarting cancels the running sequence and also restores scale, because Cancel
            // restores only position and rotation.
            if (playing)
            {
                Cancel();
                transform.localScale = cachedScale;
            }

            cachedPosition = transform.localPosition;
            cachedRotation = transform.localRotation;
            cachedScale = transform.localScale;

            Vector3 dir = config.moveDirection;
            float dist = config.moveDistance * moveDistanceMultiplier;
            // A zero override means the config's direction is used.
            if (moveDirectionOverride != Vector3.zero)
            {
                dir = moveDirectionOverride;
            }

            Vector3 offsetPos = dir * dist;
            Vector3 offsetEndPos;

            // Example: at (0,0,0) with direction (0,1,0) and distance 2, offsetBeforeMove starts
            // the part at (0,-2,0) and ends it at (0,0,0). Without it, the part moves from (0,0,0)
            // to (0,2,0).
            if (config.offsetBeforeMove)
            {
                Vector3 offsetStartPos = transform.localPosition - offsetPos;
                transform.localPosition = offsetStartPos;
            }
            offsetEndPos = transform.localPosition + offsetPos;

            playing = true;
            sequence = DOTween.Sequence();
            Tweener mover = transform.DOLocalMove(offsetEndPos, config.moveDuration);

            if (config.moveWithAnimEase)
            {
                mover.SetEase(config.moveAnimationCurve);
            }
            else
            {
                mover.SetEase(config.moveEase);
            }

            sequence.Append(mover);

            if (isScrew)
            {
                // Screw parts add two full turns about local Z over the move duration, instead of
                // rotateAmount.
                sequence.Insert(0 , transform.DOLocalRotate(new Vector3(0, 0, 720), config.moveDuration, RotateMode.LocalAxisAdd));
            }
            else if(config.rotateAmount != Vector3.zero)
            {
                sequence.Insert(0, transform.DOLocalRotate(config.rotateAmount, config.moveDuration, RotateMode.LocalAxisAdd));
            }

            if (config.scaleIn)
            {
                // Scale is set to zero straight away, so the part stays hidden until its delayed
                // scale-in begins.
                transform.localScale = Vector3.zero;
                sequence.Insert(0, transform.DOScale(cachedScale, config.scaleInDuration).SetEase(Ease.OutQuad));
            }

            // Example: stagger 0.1 with 20 parts gives delays up to 2s. With maxTime 1 every delay
            // is halved, so index 10 waits 0.5s.
            float startDelay = config.stagger * index;
            if (config.maxTime > 0)
            {
                float maxPossibleDelay = config.stagger * totalCount;
                if (maxPossibleDelay > config.maxTime)
                {
                    startDelay *= config.maxTime / maxPossibleDelay;
                }
            }
            // Prepending shifts the move, rotation and scale tweens, all inserted at time 0, by
            // the same delay.
            sequence.PrependInterval(startDelay);

            if (config.loop)
            {
                // -1 loops forever, and Yoyo plays forward and then backward in turn.
                sequence.SetLoops(-1, LoopType.Yoyo);

                if (config.loopRestDuration > 0)
                {
                    
                    sequence.AppendInterval(config.loopRestDuration);
                    sequence.SetDelay(config.loopRestDuration, true);
                }

                // Fires after every loop pass; playing stays true because the loop never ends.
                sequence.OnStepComplete(() =>
                {
                    if (onComplete != null)
                    {
                        onComplete(this);
                    }
                });
            }
            else
            {
                sequence.OnComplete(() =>
                {
                    if (onComplete != null)
                    {
                        onComplete(this);
                    }
                    // Cleared after the callback, so the callback still sees the part as playing.
                    playing = false;
                });
            }

        }
        public void Cancel()
        {
            transform.localPosition = cachedPosition;
            transform.localRotation = cachedRotation;

            if (sequence != null)
            {
                sequence.Kill();
            }
            sequence = null;
            playing = false;
        }
    }
}
