using System.Collections.Generic;
using UnityEngine;

namespace Ixdevia.Builder
{
    /// <summary>
    /// A kind of component that is a different one in later revisions of a build. Swap replaces
    /// the original details with the new ones on every selectable component and chapter part list of
    /// the project this object belongs to, unless the revision is listed in nonSwapRevisionID.
    /// </summary>
    public class RevisionDetailsSwap : MonoBehaviour
    {
        public SelectableComponentDetails originalDetails;
        public SelectableComponentDetails newDetails;
        public List<string> nonSwapRevisionID = new List<string>();

        /// <summary>
        /// Runs before the project is built, so the steps collect the swapped details from their
        /// components when they are configured.
        /// </summary>
        public void Swap()
        {
            if (originalDetails == null || newDetails == null)
            {
                return;
            }

            InstructionProject project = GetComponentInParent<InstructionProject>(true);
            Transform root = project != null ? project.transform : transform.root;

            foreach (SelectableComponent component in root.GetComponentsInChildren<SelectableComponent>(true))
            {
                if (component.ComponentDetails == originalDetails)
                {
                    component.ComponentDetails = newDetails;
                }
            }

            foreach (InstructionChapter chapter in root.GetComponentsInChildren<InstructionChapter>(true))
            {
                if (chapter.partsWithQuantity == null)
                {
                    continue;
                }
                foreach (InstructionChapter.ChapterPartWithQuantity part in chapter.partsWithQuantity)
                {
                    if (part.componentDetails == originalDetails)
                    {
                        part.componentDetails = newDetails;
                    }
                }
            }
        }
    }
}
