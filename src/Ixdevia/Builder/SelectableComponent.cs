using UnityEngine;

namespace Ixdevia.Builder
{
    /// <summary>
    /// A part of the build model the user can point at and click. It announces hover (null when the
    /// pointer leaves) and clicks through the builder's events.
    /// </summary>
    public class SelectableComponent : MonoBehaviour
    {
        [SerializeField]
        private SelectableComponentDetails componentDetails;

        /// <summary>
        /// Set when a click on this component must not select it in the chapter part list.
        /// </summary>
        public bool chapterListBlocked;

        public SelectableComponentDetails ComponentDetails
        {
            get { return componentDetails; }
            set { componentDetails = value; }
        }

        private void OnMouseEnter()
        {
            Event_SelectableComponentMouseOver.CastEvent(new Event_SelectableComponentMouseOverArguments(this));
        }

        private void OnMouseExit()
        {
            Event_SelectableComponentMouseOver.CastEvent(new Event_SelectableComponentMouseOverArguments(null));
        }

        private void OnMouseUpAsButton()
        {
            Event_SelectableComponentClick.CastEvent(new Event_SelectableComponentClickArguments(this, chapterListBlocked));
        }
    }
}
