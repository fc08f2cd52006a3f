using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ixdevia.Builder
{
    public class InstructionStepSelectComponentContainer : MonoBehaviour
    {
        public List<SelectableComponent> components;

        public bool getAllChildren;

        /// <summary>
        /// With getAllChildren, descendants are appended to the stored list itself.
        /// GetComponentsInChildren includes each listed component too, so entries repeat.
        /// </summary>
        public List<SelectableComponent> GetComponents()
        {
            if (getAllChildren)
            {
                List<SelectableComponent> children = new List<SelectableComponent>();
                foreach(SelectableComponent component in components)
                {
                    children.AddRange(component.gameObject.GetComponentsInChildren<SelectableComponent>().ToList());
                }
                components.AddRange(children);
            }
            return components;
        }
    }
}
