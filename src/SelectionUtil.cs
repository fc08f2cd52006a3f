using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Conversions between part lists and selectable lists.
/// </summary>
public static class SelectionUtil
{
    public static List<Part> CurrentSelectionToParts()
    {
        return SelectablesToParts(StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection);
    }

    /// <summary>
    /// Keeps only the selectables that are parts, in selection order.
    /// </summary>
    public static List<Part> SelectablesToParts(IEnumerable<ISelectable> selectables)
    {
        List<Part> parts = new List<Part>();
        foreach (ISelectable selectable in selectables)
        {
            if (selectable is Part part)
            {
                parts.Add(part);
            }
        }
        return parts;
    }

    public static List<ISelectable> PartsToSelectables(IEnumerable<Part> parts)
    {
        List<ISelectable> selectables = new List<ISelectable>();
        foreach (Part part in parts)
        {
            selectables.Add(part);
        }
        return selectables;
    }
}
