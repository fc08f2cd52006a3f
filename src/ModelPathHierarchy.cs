/*
 * Arranges a set of model paths into a tree under a given root, where each point takes its nearest
 * ancestor in the set as its parent. The constructor links every pair by ancestry and then sorts
 * each point's children by sibling index. GetPathsInOrder walks the tree depth first from the
 * root. Points with no ancestor in the set are left without a parent and are not included in that
 * walk.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ModelPathHierarchy
{
    private List<ModelPathHierarchyPoint> allPoints = new List<ModelPathHierarchyPoint>();

    private ModelPathHierarchyPoint rootPoint;

    public ModelPathHierarchy(ModelInternalPath rootPath, List<ModelInternalPath> otherPaths)
    {
        // Distinct relies on Equals and GetHashCode; both go by the point names, so equal paths
        // in separate objects are merged in this step.
        otherPaths = otherPaths.Distinct().ToList();

        rootPoint = new ModelPathHierarchyPoint(rootPath);

        rootPoint = new ModelPathHierarchyPoint(rootPath);
        allPoints.Add(rootPoint);

        foreach (var otherPath in otherPaths)
        {
            // The root was already added, so an equal path in the list is skipped to avoid a
            // second node for it.
            if (otherPath == rootPath)
            {
                continue;
            }
            allPoints.Add(new ModelPathHierarchyPoint(otherPath));
        }

        foreach (var pointA in allPoints)
        {
            foreach (var pointB in allPoints)
            {
                if (pointB == pointA)
                {
                    continue;
                }

                // This branch runs when B is an ancestor of A. The first ancestor found becomes
                // A's parent, and a later one replaces it only if it lies below the current
                // parent, so A settles on its nearest ancestor. For [R, A, B], with [R] and [R, A]
                // in the set, [R] is taken first and then replaced by [R, A].
                if (ModelInternalPath.PathIsChild(pointB.path, pointA.path))
                {
                    if (pointA.parent == null)
                    {
                        //a is a child of b
                        pointA.parent = pointB;
                        pointB.children.Add(pointA);
                    }
                    else if (ModelInternalPath.PathIsChild(pointA.parent.path, pointB.path))
                    {
                        pointA.parent.children.Remove(pointA);
                        pointA.parent = pointB;
                        pointB.children.Add(pointA);
                    }
                }
            }
        }

        foreach (var point in allPoints)
        {
            // Children are ordered by their last point's sibling index, which sets the sibling
            // order of the walk below.
            point.children = point.children.OrderBy(x => x.path.GetSiblingIndex()).ToList();
        }
    }

    /// <summary>
    /// Pre-order: each point comes before its descendants, and siblings follow their sorted order.
    /// </summary>
    public List<ModelPathHierarchyPoint> GetPathsInOrder()
    {
        List<ModelPathHierarchyPoint> allPointsInOrder = new List<ModelPathHierarchyPoint>();

        allPointsInOrder.Add(rootPoint);

        foreach (var child in rootPoint.children)
        {
            allPointsInOrder.Add(child);
            allPointsInOrder.AddRange(child.GetChildPoints());
        }

        return allPointsInOrder;
    }


    public class ModelPathHierarchyPoint
    {
        public ModelInternalPath path;
        public List<ModelPathHierarchyPoint> children;

        public ModelPathHierarchyPoint parent;

        public ModelPathHierarchyPoint(ModelInternalPath path)
        {
            this.path = path;
            children = new List<ModelPathHierarchyPoint>();
        }

        public List<ModelPathHierarchyPoint> GetChildPoints()
        {
            List<ModelPathHierarchyPoint> allChildren = new List<ModelPathHierarchyPoint>();

            foreach (var child in children)
            {
                allChildren.Add(child);
                allChildren.AddRange(child.GetChildPoints());
            }

            return allChildren;
        }

        /// <summary>
        /// Two hierarchy points are equal when their paths match by point names.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            ModelPathHierarchyPoint p = obj as ModelPathHierarchyPoint;

            return (path == p.path);
        }

        public static bool operator ==(ModelPathHierarchyPoint a, ModelPathHierarchyPoint b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return (a.path == b.path);
        }

        public static bool operator !=(ModelPathHierarchyPoint a, ModelPathHierarchyPoint b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }


}
