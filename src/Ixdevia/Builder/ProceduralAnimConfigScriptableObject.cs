/*
 * Asset holding the settings for one procedural animation type. Each ProceduralBuilderAnimSubAnim
 * reads its move, rotation, scale, stagger and loop settings from one of these.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.Utility;
using Newtonsoft.Json;
using DG.Tweening;

namespace Ixdevia.Builder
{
    [CreateAssetMenu(fileName = "AnimSettings" , menuName = "Component/New Procedural Anim Settings", order = 30)]
    public class ProceduralAnimConfigScriptableObject : ScriptableObject
    {
        public enum AnimType
        {
            None,
            BuildIn,
            Explode,
            PartsListBounce,
            Celebration,
        }

        [SerializeField]
        public AnimType animType;

        [SerializeField]
        public bool loop;
        /// <summary>
        /// Rest added at the end of each loop and as a start delay; used only when loop is set and
        /// the value is positive.
        /// </summary>
        [SerializeField]
        public float loopRestDuration;

        /// <summary>
        /// When set, the part is first pulled back by the move offset, so the move ends at its
        /// resting place.
        /// </summary>
        [SerializeField]
        public bool offsetBeforeMove;
        /// <summary>
        /// Uses moveAnimationCurve as the ease instead of moveEase.
        /// </summary>
        [SerializeField]
        public bool moveWithAnimEase;
        [SerializeField]
        public AnimationCurve moveAnimationCurve;
        [SerializeField]
        public Ease moveEase = Ease.InOutQuad;
        [SerializeField]
        public float moveDistance;
        [SerializeField]
        public Vector3 moveDirection = Vector3.zero;
        [SerializeField]
        public float moveDuration = 0.5f;

        /// <summary>
        /// Added on local axes over moveDuration; ignored for parts marked as screws.
        /// </summary>
        [SerializeField]
        public Vector3 rotateAmount = Vector3.zero;

        [SerializeField]
        public bool scaleIn;
        [SerializeField]
        public float scaleInDuration = 0.25f;
        /// <summary>
        /// Seconds of delay per child index.
        /// </summary>
        [SerializeField]
        public float stagger;
        /// <summary>
        /// When positive, caps the longest stagger delay at this value by scaling all the delays
        /// down.
        /// </summary>
        [SerializeField]
        public float maxTime;
    }
}
