/*
 * Identifies a node in an imported model's hierarchy as the list of points from the root down to
 * that node. Equals, == and the hash all go by point names alone, so sibling indexes never affect
 * comparisons; the last point's sibling index is used for ordering. The static helpers test
 * ancestry and re-root paths by copying point lists, leaving their inputs unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ModelInternalPath
{
    /// <summary>
    /// The first entry is the root and the last is the node itself; GetName and GetSiblingIndex
    /// read the last entry.
    /// </summary>
    public List<ModelPathPoint> pathPoints;

    public string GetName()
    {
        return pathPoints[pathPoints.Count - 1].pointName;
    }

    public override string ToString()
    {
        // Each name is followed by a slash, so [Root, Arm] becomes "Root/Arm/".
        string fullPathName = string.Empty;
        foreach(var pathPoint in pathPoints)
        {
            fullPathName += pathPoint.pointName + "/";
        }
        return fullPathName;
    }

    public ModelInternalPath(List<ModelPathPoint> pathPoints)
    {
        this.pathPoints = pathPoints;
    }

    public ModelInternalPath() { }

    public ModelInternalPath GetParentPath()
    {
        // A path with one point or none has no parent, so null is returned.
        if(pathPoints.Count <= 1)
        {
            return null;
        }

        List<ModelPathPoint> newPath = new List<ModelPathPoint>();
        newPath.AddRange(pathPoints);
        newPath.RemoveAt(pathPoints.Count - 1);
        return new ModelInternalPath(newPath);
    }

    public int GetSiblingIndex()
    {
        return pathPoints[pathPoints.Count - 1].siblingIndex;
    }

    /// <summary>
    /// A strict prefix test by name: [A, B] is a parent of [A, B, C], but not of itself or of [A,
    /// C].
    /// </summary>
    public static bool PathIsChild(ModelInternalPath potentialParent, ModelInternalPath potentialChild)
    {
        if (potentialChild.pathPoints.Count <= potentialParent.pathPoints.Count)
        {
            return false; //child must be lower in the hierarchy, not the same or higher
        }
        for (int i = 0; i < potentialParent.pathPoints.Count; i++)
        {
            if (potentialChild.pathPoints[i] != potentialParent.pathPoints[i])
            {
                return false; //child must be lower in the hierarchy, not the same or higher
            }
        }
        return true;
    }

    public override bool Equals(object obj)
    {
        // The type is matched exactly, so an instance of a derived type never equals one of this
        // type.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        ModelInternalPath p = obj as ModelInternalPath;
        if (p.pathPoints.Count != pathPoints.Count)
        {
            return false;
        }
        for (int i = 0; i < pathPoints.Count; i++)
        {
            if(p.pathPoints[i] != pathPoints[i])
            {
                return false;
            }
        }
        return true;
    }

    public static bool operator ==(ModelInternalPath a, ModelInternalPath b)
    {
        // This also covers the case where both sides are null.
        if (ReferenceEquals(a, b))
        {
            return true;
        }

        if (((object)a == null) || ((object)b == null))
        {
            return false;
        }

        if (a.pathPoints.Count != b.pathPoints.Count)
        {
            return false;
        }
        for (int i = 0; i < a.pathPoints.Count; i++)
        {
            if (b.pathPoints[i] != a.pathPoints[i])
            {
                return false;
            }
        }
        return true;
    }


    public static bool operator !=(ModelInternalPath a, ModelInternalPath b)
    {
        return !(a == b);
    }

    /// <summary>
    /// The hash is based on the point names, so equal paths hash the same and HashSet, Dictionary
    /// keys and Linq Distinct will merge them.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            int hash = 17;
            foreach (var pathPoint in pathPoints)
            {
                hash = hash * 31 + ((object)pathPoint == null || pathPoint.pointName == null ? 0 : pathPoint.pointName.GetHashCode());
            }
            return hash;
        }
    }

    /// <summary>
    /// Drops the first newRoot.Count - 1 points, so the last point of newRoot becomes the first.
    /// Target [A, B, C, D] with newRoot [A, B] gives [B, C, D]. Target is expected to lie under
    /// newRoot; this is not checked.
    /// </summary>
    public static ModelInternalPath SetNewRoot(ModelInternalPath target, ModelInternalPath newRoot)
    {
        List<ModelPathPoint> newPath = new List<ModelPathPoint>();
        newPath.AddRange(target.pathPoints);
        newPath.RemoveRange(0, newRoot.pathPoints.Count-1);
        return new ModelInternalPath(newPath);
    }

    /// <summary>
    /// The result holds only the last point, and that point object is shared with target rather
    /// than copied.
    /// </summary>
    public static ModelInternalPath MakeRoot(ModelInternalPath target)
    {
        List<ModelPathPoint> newPath = new List<ModelPathPoint>();
        var point = target.pathPoints[target.pathPoints.Count - 1];
        newPath.Add(point);
        return new ModelInternalPath(newPath);
    }

    public class ModelPathPoint
    {
        public string pointName;
        public int siblingIndex;

        public ModelPathPoint(string fileName, int siblingIndex)
        {
            this.pointName = fileName;
            this.siblingIndex = siblingIndex;
        }

        public ModelPathPoint() { }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            ModelPathPoint p = obj as ModelPathPoint;

            // Points are compared by name only; siblingIndex is ignored.
            return (pointName == p.pointName);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(ModelPathPoint a, ModelPathPoint b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            //base it straight on filename as we can't guarantee that siblings won't have the same name
            if (a.pointName != b.pointName)
            {
                return false;
            }

            return true;
        }

        public static bool operator !=(ModelPathPoint a, ModelPathPoint b)
        {
            return !(a == b);
        }
    }
}
