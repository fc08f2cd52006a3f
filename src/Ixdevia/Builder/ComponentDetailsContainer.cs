using UnityEngine;

namespace Ixdevia.Builder
{
    /// <summary>
    /// Carries the details of the build component a model prefab shows, so a model loaded from an
    /// asset bundle can be named after its component.
    /// </summary>
    public class ComponentDetailsContainer : MonoBehaviour
    {
        public SelectableComponentDetails componentDetails;
    }
}
