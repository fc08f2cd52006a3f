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
        public string locationDescription;
        [TextArea]
        public string componentDescription;
    }
}
