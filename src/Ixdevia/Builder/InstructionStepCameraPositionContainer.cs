/*
 * Plain inspector data for a camera move: a target vector plus a flag and value for overriding the
 * tween time.
 */
using UnityEngine;

namespace Ixdevia.Builder
{
    public class InstructionStepCameraPositionContainer : MonoBehaviour
    {
        public const float TWEEN_TIME = 1.0f;
        [SerializeField]
        public Vector3 desiredPosition;
        [SerializeField]
        public bool shouldOverrideTime;
        [SerializeField]
        public float overrideTime;
    }
}
