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
        /// With getAllChildren, the listed components and their descendants are returned, each
        /// once; the stored list is left as it is.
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
                return components.Union(children).ToList();
            }
            return components;
        }
    }
}
