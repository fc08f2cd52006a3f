/*
 * Mirrors a Unity GameObject hierarchy as a tree of holders, each recording its parent, its index
 * among its siblings and a path of name-and-index points from the root. Constructing a holder
 * eagerly builds its whole subtree, because the constructor creates a holder for each child
 * transform, and each of those does the same. The finished tree can be flattened in depth-first
 * order or searched for the holder whose path matches a given one.
 */
using System.Collections.Generic;

using UnityEngine;

public class CustomModelHolder
{
    public CustomModelHolder parent = null;
    public int siblingIndex;
    public List<CustomModelHolder> children = null;
    public GameObject associatedGameobject;

    public ModelInternalPath modelInternalPath;

    private CustomModelHolder parentForRecursiveChildSearch;
    public CustomModelHolder(CustomModelHolder parent,int siblingIndex, GameObject modelSection)
    {
        this.parent = parent;
        this.siblingIndex = siblingIndex;
        this.associatedGameobject = modelSection;
        
        // A root's path holds one point with its own name and index 0, whatever siblingIndex was
        // passed. For example, root "Robot" gives [("Robot",0)], and its third child "Arm" gives
        // [("Robot",0),("Arm",2)].
        if (parent == null)
        {
            string name = modelSection.name;
            this.modelInternalPath = new ModelInternalPath(new List<ModelInternalPath.ModelPathPoint> { new ModelInternalPath.ModelPathPoint(name, 0) });
        }
        else
        {
            ModelInternalPath newModelInternalPath = new ModelInternalPath();
            newModelInternalPath.pathPoints = new List<ModelInternalPath.ModelPathPoint>();
            newModelInternalPath.pathPoints.AddRange(parent.modelInternalPath.pathPoints);
            newModelInternalPath.pathPoints.Add(new ModelInternalPath.ModelPathPoint(modelSection.name, siblingIndex));
            this.modelInternalPath = newModelInternalPath;
        }

        // Must be set before GetAllChildren runs, because that method reads this field as the
        // parent of each new child holder.
        this.parentForRecursiveChildSearch = this; 
        children = GetAllChildren();
    }
    
    private List<CustomModelHolder> GetAllChildren()
    {
        List<CustomModelHolder> children = new List<CustomModelHolder>();
        for (int i = 0; i < parentForRecursiveChildSearch.associatedGameobject.transform.childCount; i++)
        {
            GameObject childGameobject = parentForRecursiveChildSearch.associatedGameobject.transform.GetChild(i).gameObject;
            CustomModelHolder childModelSection = new CustomModelHolder(parentForRecursiveChildSearch, i, childGameobject);
            children.Add(childModelSection);
        }
        return children;
    }    
    
    /// <summary>RECURSIVE METHOD</summary>
    public List<CustomModelHolder> GetAllChildrenRecursiveAsOrderedList()
    {
        // Builds the list in pre-order and leaves out this holder: a root with children A (which
        // has child A1) and B yields [A, A1, B].
        List<CustomModelHolder> allChildren = new List<CustomModelHolder>();
        for (int i = 0; i < children.Count; i++)
        {
            allChildren.Add(children[i]);
            allChildren.AddRange(children[i].GetAllChildrenRecursiveAsOrderedList());
        }

        return allChildren;
    }

    public CustomModelHolder GetInternalCustomModelHolderForPath(ModelInternalPath path)
    {
        if(this.modelInternalPath == path)
        {
            return this;
        }

        // Returns the first match in that pre-order, or null when neither this holder nor any
        // descendant matches.
        List<CustomModelHolder> flatModelStructure = GetAllChildrenRecursiveAsOrderedList();

        foreach (CustomModelHolder holder in flatModelStructure)
        {
            if(holder.modelInternalPath == path)
            {
                return holder;
            }
        }

        return null;
    }
}
