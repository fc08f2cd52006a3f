using JalveVio.Bottango.Articulation;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Tree data for one part in the hierarchy panel. Two items are the same row when they hold the
    /// same part; locked parts cannot be dragged.
    /// </summary>
    public class HierarchyCellItemData : ITreeViewItemData
    {
        public Part target;

        public HierarchyCellItemData(Part target)
        {
            this.target = target;
        }

        public bool CanBeParent()
        {
            return target != null && target.CanBeParent();
        }

        public bool IsEquivilent(ITreeViewItemData searchedForData)
        {
            return target != null && searchedForData is HierarchyCellItemData other && other.target == target;
        }

        public ISelectable GetSelectable()
        {
            return target;
        }

        public bool CanReorder()
        {
            return target != null && !target.Locked;
        }

        public string GetName()
        {
            return target == null ? "Empty Part" : target.Name;
        }
    }
}
