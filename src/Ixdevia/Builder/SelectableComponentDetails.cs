using UnityEngine;

namespace Ixdevia.Builder
{
    /// <summary>
    /// What a kind of build component is: its name, where it goes and a description. Every
    /// selectable component of the same kind shares one of these, so they are compared by reference.
    /// </summary>
    [CreateAssetMenu(menuName = "Builder/Selectable Component Details")]
    public class SelectableComponentDetails : ScriptableObject
    {
        public string componentName;
        // The project the component comes from, shown as the path of a model from an asset bundle.
        public string projectName;
        public string locationDescription;
        [TextArea]
        public string componentDescription;
    }
}
