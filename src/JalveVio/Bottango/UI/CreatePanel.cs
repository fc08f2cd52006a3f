using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// The create tab of Configure mode: the cells of every kind of part that can be created. It is
    /// shown when the create button is clicked and closed by its close button; dragging a cell out
    /// of this panel creates the part where it is dropped.
    /// </summary>
    public class CreatePanel : ActivatableBaseMenu
    {
        protected override void Awake()
        {
            base.Awake();

            // A drag counts as dragged out once it leaves the whole panel, not only the cell's row.
            foreach (CreateCell cell in GetComponentsInChildren<CreateCell>(true))
            {
                if (cell.menuBounds == null)
                {
                    cell.menuBounds = transform as RectTransform;
                }
            }
        }

        public void HandleCloseClicked()
        {
            EventsManager.Instance.SendEvent(new UIEvent_CloseCreateClicked());
        }
    }
}
