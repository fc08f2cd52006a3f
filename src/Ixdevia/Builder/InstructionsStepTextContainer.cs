/*
 * Holds one multi-line step text entered in the inspector.
 */
using UnityEngine;

namespace Ixdevia.Builder
{
    public class InstructionsStepTextContainer : MonoBehaviour
    {
        [TextArea(5, 50)]
        [SerializeField]
        public string stepText;
    }
}
