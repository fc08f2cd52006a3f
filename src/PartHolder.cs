/*
 * Mirrors the scene hierarchy of parts as a tree of holders, so a part and its descendants can be
 * collected or cloned as one unit. Building a holder reads the part's view transform: its parent
 * becomes the parent part, and each child transform that maps to a part becomes a child holder,
 * recursively. ConvertToClone walks the same tree, duplicating every part and returning a map from
 * each original part to its copy.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class PartHolder
{
    public Part part;
    public Part parent;
    public int siblingIndex;
    public List<PartHolder> children = new List<PartHolder>();
    public PartHolder() { }
    /// <summary>
    /// Builds the whole subtree at construction, so the holder is a snapshot of the scene at that
    /// moment. The parent is null when the parent object is not a part.
    /// </summary>
    public PartHolder(Part part)
    {
        this.part = part;
        parent = PartDepot.Instance.GetPart(part.partView.transform.parent.gameObject);

        this.siblingIndex = part.partView.transform.GetSiblingIndex();
        this.children = GetAllChildPartHoldersImmediate();
    }

    /// <summary>
    /// Depth-first, each part before its own descendants: for A with children B{C} and D, it
    /// returns [B, C, D]. The holder's own part is not included.
    /// </summary>
    public List<Part> GetAllChildParts()
    {
        List<Part> allChildPartsAndSites = new List<Part>();
        for (int i = 0; i < children.Count; i++)
        {
            allChildPartsAndSites.Add(children[i].part);
            allChildPartsAndSites.AddRange(children[i].GetAllChildParts());
        }

        return allChildPartsAndSites;
    }


    /// <summary>
    /// Builds fresh holders from the current scene for each child, so it reflects later scene
    /// changes but costs a full rebuild per call.
    /// </summary>
    public List<PartHolder> GetAllChildHoldersRecursive()
    {
        List<PartHolder> allChildPartsAndSites = new List<PartHolder>();
        for (int i = 0; i < children.Count; i++)
        {
            allChildPartsAndSites.Add(new PartHolder(children[i].part));
            allChildPartsAndSites.AddRange(children[i].GetAllChildHoldersRecursive());
        }

        return allChildPartsAndSites;
    }

    /// <summary>
    /// Returns the existing holder objects in the same depth-first order, without rereading the
    /// scene.
    /// </summary>
    public List<PartHolder> GetAllChildHoldersRecursiveNoReinitializationOfHolder()
    {
        List<PartHolder> allChildHoldersButWithoutReinitializingAllHolders = new List<PartHolder>();
        for (int i = 0; i < children.Count; i++)
        {
            allChildHoldersButWithoutReinitializingAllHolders.Add(children[i]);
            allChildHoldersButWithoutReinitializingAllHolders.AddRange(children[i].GetAllChildHoldersRecursiveNoReinitializationOfHolder());
        }

        return allChildHoldersButWithoutReinitializingAllHolders;
    }

    /// <summary>
    /// Child transforms with no registered part are skipped, so non-part objects never appear in
    /// the tree.
    /// </summary>
    private List<PartHolder> GetAllChildPartHoldersImmediate()
    {
        List<PartHolder> childHolders = new List<PartHolder>();

        for (int i = 0; i < part.partView.gameObject.transform.childCount; i++)
        {
            Part potentialChild = PartDepot.Instance.GetPart(this.part.partView.transform.GetChild(i).gameObject);
            if (potentialChild != null)
            {
                PartHolder holder = new PartHolder(potentialChild);
                childHolders.Add(holder);
            }
        }

        return childHolders;
    }

    //because the PartHolder can be used as prefabs, they references to the part itself within the holders need to be replaced on instantiation
    //this method creates clones of themselves and their children, assigning the given newParent as parent for the top
    public Dictionary<Part, Part> ConvertToClone(Part newParent, bool rename)
    {
        // The holder is changed in place: part is swapped for its duplicate, and the original is
        // kept only as a key in the returned map.
        Dictionary<Part, Part> oldToNewPartLookup = new Dictionary<Part, Part>();

        Part oldPart = part;
        part = part.CreateDuplicate();
        oldPart.DeepCopyFieldsOntoPart(part, rename);
        // The clone's sibling index is one past the original's.
        siblingIndex++;

        if (newParent != null)
        {
            // A null newParent keeps the parent the holder was built with.
            parent = newParent;
        }

        oldToNewPartLookup.Add(oldPart, part);

        foreach (PartHolder child in this.children)
        {
            // Only the top clone can be renamed. Children are cloned under the new part, and their
            // maps are merged in; Dictionary.Add would throw if the same original part appeared
            // twice.
            Dictionary<Part, Part> newChildHolder = child.ConvertToClone(part, false);
            foreach (Part parentPart in newChildHolder.Keys)
            {
                oldToNewPartLookup.Add(parentPart, newChildHolder[parentPart]);
            }
        }
        return oldToNewPartLookup;
    }

}
