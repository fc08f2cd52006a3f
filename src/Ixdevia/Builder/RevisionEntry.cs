using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ixdevia.Builder
{
    /// <summary>
    /// One revision of a built project: the parts it replaces. A swap with no replacement removes the
    /// original part.
    /// </summary>
    [Serializable]
    public class RevisionEntry
    {
        [Serializable]
        public class revisionSwap
        {
            public GameObject original;
            public GameObject swap;
        }

        public string revisionID = string.Empty;
        public List<revisionSwap> swaps = new List<revisionSwap>();
    }
}
