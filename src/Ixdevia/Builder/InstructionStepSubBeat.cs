/*
 * One sub-beat of a step, held as inspector data grouped by feature. Each has-flag switches on
 * text, selection or camera output that BaseInstructionStep.ActivateSubBeat sends when this
 * sub-beat becomes current, and the You flags show or hide the You state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ixdevia.Builder
{
    public class InstructionStepSubBeat : MonoBehaviour
    {
        [EasyEditor.Inspector(group = "Text")]
        public bool hasText;
        [EasyEditor.Visibility("hasText", true)]
        [TextArea(5, 50)]
        [SerializeField]
        public string stepText;

        /// <summary>
        /// Used only when both hasText and hasChar are set; otherwise the text goes out with no
        /// animation ID and default colours.
        /// </summary>
        [EasyEditor.Visibility("hasChar", true)]
        [SerializeField]
        public string charAnimID = string.Empty;
        [EasyEditor.Visibility("hasChar", true)]
        [SerializeField]
        public Color bgColor = Color.black;
        [EasyEditor.Visibility("hasChar", true)]
        [SerializeField]
        public Color textColor = Color.black;
        [EasyEditor.Visibility("hasText", true)]
        public bool hasChar;


        [EasyEditor.Inspector(group = "Selection")]
        public bool hasSelection;
        [EasyEditor.Visibility("hasSelection", true)]
        public List<SelectableComponent> components;

        [EasyEditor.Visibility("hasSelection", true)]
        public bool getAllChildren;

        [EasyEditor.Inspector(group = "Camera")]
        public bool hasCamera;
        [EasyEditor.Visibility("hasCamera", true)]
        public const float TWEEN_TIME = 1.0f;
        [EasyEditor.Visibility("hasCamera", true)]
        [SerializeField]
        public Vector3 desiredPosition;
        [EasyEditor.Visibility("hasCamera", true)]
        [SerializeField]
        public float desiredYPosition;
        [EasyEditor.Visibility("hasCamera", true)]
        [SerializeField]
        public bool shouldOverrideTime;
        [EasyEditor.Visibility("shouldOverrideTime", true)]
        [SerializeField]
        public float overrideTime;

        [EasyEditor.Inspector(group = "You")]
        [SerializeField]
        public bool hideYou;
        /// <summary>
        /// Checked before hideYou, so it wins when both are set.
        /// </summary>
        [SerializeField]
        public bool showYou;

        [EasyEditor.Inspector(group = "Pause")]
        [SerializeField]
        public bool pause = true;

        /// <summary>
        /// With getAllChildren, the listed components and their descendants are returned, each
        /// once, the same as in InstructionStepSelectComponentContainer; the stored list is left
        /// as it is.
        /// </summary>
        public List<SelectableComponent> GetComponents()
        {
            if (getAllChildren)
            {
                List<SelectableComponent> children = new List<SelectableComponent>();
                foreach (SelectableComponent component in components)
                {
                    children.AddRange(component.gameObject.GetComponentsInChildren<SelectableComponent>().ToList());
                }
                return components.Union(children).ToList();
            }
            return components;
        }
    }
}
