using System.Collections.Generic;
using UnityEngine;

namespace Ixdevia.Builder
{
    /// <summary>
    /// A model that looks different in later revisions of a build: when a revision is set, the
    /// original is hidden and the new model shown, unless the revision is listed in
    /// nonSwapRevisionID.
    /// </summary>
    public class RevisionModelSwap : MonoBehaviour
    {
        public GameObject original;
        public GameObject newModel;
        public List<string> nonSwapRevisionID = new List<string>();
    }
}
