using System.Collections.Generic;
using UnityEngine;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Data representation for a given BotAnimationClip for the Animation Tree View
/// </summary>
public class AnimationsCellDataItem : ITreeViewItemData
{
    /// <summary>
    /// Data item for one clip in the animation tree view.
    /// </summary>
    public BotAnimationClip clip;

    /// <summary>
    /// Determines if this animation can be a 'folder'. There is not yet this in Bottango,
    /// it may come in the future.
    /// </summary>
    /// <returns>Bool, whether this data can be a 'folder' holding other TreeViewItems</returns>
    public bool CanBeParent()
    {
        return false;
    }

    /// <summary>
    /// For the purposes of the TonicTreeView, it checks if this data points to the same underlying animation object
    /// </summary>
    /// <param name="searchedForData">Another ITreeViewItemData</param>
    /// <returns>Bool, whether this object holds a reference to the same underlying animation object</returns>
    public bool IsEquivilent(ITreeViewItemData searchedForData)
    {
        // Equivalence is by clip reference, so two items for the same clip match, and an item with
        // a null clip matches another one with a null clip.
        if(searchedForData is AnimationsCellDataItem && (searchedForData as AnimationsCellDataItem).clip == clip)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// If set, returns the ISelectable object that can be added to the SelectionManager
    /// </summary>
    /// <returns>The ISeletable object</returns>
    public ISelectable GetSelectable()
    {
        // Returns null, so clip rows add nothing to the selection manager through this method.
        return null;
    }

    /// <summary>
    /// If set, returns a dictionary of SelectionSets keyed to their ISelectables. This allows the
    /// Data item to have multiple components set raw as selectable, like an Articulation and an Armature
    /// for an Armature Editor
    /// </summary>
    /// <returns>Dictionary of the selectable objects and their appropriate selction sets</returns>
    public Dictionary<ISelectable, SelectionSet> GetSelectables()
    {
        // Returns a new empty dictionary on each call rather than null.
        return new Dictionary<ISelectable, SelectionSet>();
    }

    /// <summary>
    /// Whether this AnimationClip can be reordered in the list
    /// </summary>
    /// <returns>Bool, whether this can be moved or not</returns>
    public bool CanReorder()
    {
        return true;
    }

    /// <summary>
    /// The human readable name of this data item. Generally just pass through its name field
    /// </summary>
    /// <returns>BotAnimationClip Name</returns>
    public string GetName()
    {
        // Throws when clip is null.
        return clip.name;
    }


    /// <summary>
    /// Constructors
    /// </summary>
    public AnimationsCellDataItem(BotAnimationClip clip)
    {
        this.clip = clip;
    }
}
