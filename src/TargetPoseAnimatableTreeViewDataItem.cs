/*
 * Holds tree view data for one animatable in a target pose list. Items are leaves that cannot be
 * reordered, and two items are equal when they refer to the same animatable. An item is selectable
 * only when its animatable is a Part, and it then maps to the part selection set.
 */
using System.Collections.Generic;
using JalveVio.Bottango;

public class TargetPoseAnimatableTreeViewDataItem : ITreeViewItemData
{
    public IAnimatable animatable;

    public bool CanBeParent()
    {
        return false;
    }

    public bool IsEquivilent(ITreeViewItemData searchedForData)
    {
        // Matching is by animatable reference, so a freshly built item for the same animatable
        // matches an existing one.
        if (searchedForData is TargetPoseAnimatableTreeViewDataItem && (searchedForData as TargetPoseAnimatableTreeViewDataItem).animatable == animatable)
        {
            return true;
        }
        return false;
    }

    public ISelectable GetSelectable()
    {
        if (animatable is JalveVio.Bottango.Articulation.Part)
        {
            return animatable as JalveVio.Bottango.Articulation.Part;
        }
        return null;
    }

    public Dictionary<ISelectable, SelectionSet> GetSelectables()
    {
        // A non-Part animatable yields an empty dictionary rather than null.
        Dictionary<ISelectable, SelectionSet> dict = new Dictionary<ISelectable, SelectionSet>();
        if (animatable is JalveVio.Bottango.Articulation.Part)
        {
            dict.Add(animatable as JalveVio.Bottango.Articulation.Part, StudioSelectionManager.Instance.PartSelectionSet);
        }
        return dict;
    }

    public bool CanReorder()
    {
        return false;
    }

    public string GetName()
    {
        // Null and non-Part animatables get fixed placeholder names.
        if (animatable == null)
        {
            return "Empty Animatable";
        }

        if (animatable is JalveVio.Bottango.Articulation.Part)
        {
            return (animatable as JalveVio.Bottango.Articulation.Part).Name;
        }
        return "Non Part Animatable";
    }

    public TargetPoseAnimatableTreeViewDataItem(IAnimatable animatable)
    {
        this.animatable = animatable;
    }
}
