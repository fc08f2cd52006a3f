/*
 * Wraps one weight point as tree data: a leaf that cannot be reordered, identified by its weight
 * point reference, selecting its target pose, and named by the point's position.
 */
using JalveVio.Bottango;

public class PoseBlendSubcellDataItem : ITreeViewItemData
{
    public PoseBlend.PoseBlendWeightPoint weightPoint;

    public PoseBlendSubcellDataItem(PoseBlend.PoseBlendWeightPoint weightPoint)
    {
        this.weightPoint = weightPoint;
    }

    public bool CanBeParent()
    {
        return false;
    }

    /// <summary>
    /// Two wrappers are equivalent only when they hold the same weight point object.
    /// </summary>
    public bool IsEquivilent(ITreeViewItemData searchedForData)
    {
        if (searchedForData is PoseBlendSubcellDataItem && (searchedForData as PoseBlendSubcellDataItem).weightPoint == weightPoint)
        {
            return true;
        }
        return false;
    }

    public ISelectable GetSelectable()
    {
        return weightPoint.targetPose;
    }

    public bool CanReorder()
    {
        return false;
    }

    public string GetName()
    {
        if (weightPoint == null)
        {
            // A wrapper with no weight point gets a fixed placeholder name.
            return "Empty Weight Point";
        }

        return weightPoint.position.ToString();
    }
}
