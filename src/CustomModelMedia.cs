/*
 * Records per-model edits to an imported model's hierarchy, each keyed by a ModelInternalPath:
 * collapsed subtrees, hidden nodes, nodes converted into parts, and pivot offsets. Lookups compare
 * paths by point names, and the add methods keep at most one entry per path. The initialized flag
 * is excluded from JSON and set by the constructor, so both new and deserialised instances report
 * true.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomModelMedia
{
    /// <summary>
    /// Marks a model node to be turned into a part; each subclass decides which part GetNewPart
    /// builds for that path.
    /// </summary>
    public abstract class ConversionPoint
    {
        public ModelInternalPath path;

        public abstract JalveVio.Bottango.Articulation.Part GetNewPart();
    }

    public class JointConversionPoint : ConversionPoint
    {
        /// <summary>
        /// Builds an articulation joint bound to this conversion's path.
        /// </summary>
        public override JalveVio.Bottango.Articulation.Part GetNewPart()
        {
            var joint = new ArticulationJoint();
            joint.ModelInternalPath = path;   
            return joint;  
        }
    }

    public List<ModelInternalPath> collapsePoints = new List<ModelInternalPath> ();
    public List<ConversionPoint> conversionPoints = new List<ConversionPoint>();

    public List<ModelInternalPath> hiddenPoints = new List<ModelInternalPath>();

    public List<CustomModelPivotOffset> pivotOffsets = new List<CustomModelPivotOffset>();

    public MediaPath mediaPath;
    public ModelInternalPath modelRootPath;
    public float scaleFactor;

    [Newtonsoft.Json.JsonIgnore]
    public bool initialized;

    public CustomModelMedia()
    {
        initialized = true;
    }
    
    /// <summary>
    /// All four lists are replaced rather than cleared, so a list obtained earlier keeps its old
    /// contents.
    /// </summary>
    public void Init(ModelInternalPath rootPath, float scaleFactor)
    {
        collapsePoints = new List<ModelInternalPath>();
        conversionPoints = new List<ConversionPoint>();
        hiddenPoints = new List<ModelInternalPath>();
        pivotOffsets = new List<CustomModelPivotOffset>();
        this.modelRootPath = rootPath;
        this.scaleFactor = scaleFactor;
        initialized = true;
    }

    /// <summary>
    /// True only for nodes strictly below a collapse point, not for the collapse point itself; with
    /// A/B collapsed, A/B/C is collapsed but A/B is not.
    /// </summary>
    public bool PointIsCollapsed(ModelInternalPath point)
    {
        foreach (var collapsePoint in collapsePoints)
        {
            if (ModelInternalPath.PathIsChild(collapsePoint, point))
            {
                return true;
            }
        }

        return false;
    }

    public bool PointIsCollapsePoint(ModelInternalPath point)
    {
        return collapsePoints.Contains(point);
    }

    public bool PointIsRoot(ModelInternalPath point)
    {
        return point == modelRootPath;
    }


    /// <summary>
    /// Only an exact path match hides a node; descendants of a hidden node are not reported as
    /// hidden here.
    /// </summary>
    public bool PointIsVisible(ModelInternalPath point)
    {
        foreach (var hidden in hiddenPoints)
        {
            if (hidden == point)
            {
                return false;
            }
        }
        return true;
    }

    public void AddHiddenPoint(ModelInternalPath point)
    {
        if (!hiddenPoints.Contains(point))
        {
            hiddenPoints.Add(point);
        }
    }

    public void RemoveHiddenPoint(ModelInternalPath point)
    {
        if (hiddenPoints.Contains(point))
        {
            hiddenPoints.Remove(point);
        }
    }


    public bool PointIsConverted(ModelInternalPath path)
    {
        foreach (var point in conversionPoints)
        {
            if (point.path == path)
            {
                return true;
            }
        }

        return false;
    }

    public ConversionPoint GetConversionPointForPath(ModelInternalPath path)
    {
        foreach (var point in conversionPoints)
        {
            if (point.path == path)
            {
                return point;
            }
        }
        return null;
    }

    /// <summary>
    /// Collapse points already inside the new one are dropped first. With A/B/C stored, adding A/B
    /// removes A/B/C and keeps A/B. Ancestors are not checked, so adding A/B/C while A/B is stored
    /// keeps both.
    /// </summary>
    public void AddCollapse(ModelInternalPath path)
    {
        if (!collapsePoints.Contains(path))
        {
            List<ModelInternalPath> pathsToCollapse = new List<ModelInternalPath>();

            foreach (var point in collapsePoints)
            {
                if (ModelInternalPath.PathIsChild(path, point))
                {
                    pathsToCollapse.Add(point);
                }
            }

            // Removal happens in a second loop because the first loop is still iterating
            // collapsePoints.
            foreach (var point in pathsToCollapse)
            {
                RemoveCollapse(point);
            }

            collapsePoints.Add(path);
        }
    }

    public void RemoveCollapse(ModelInternalPath path)
    {
        if (collapsePoints.Contains(path))
        {
            collapsePoints.Remove(path);
        }
    }

    /// <summary>
    /// The first conversion stored for a path wins; later ones for the same path are ignored rather
    /// than replacing it.
    /// </summary>
    public void AddConversion(ConversionPoint conversion)
    {
        foreach (var point in conversionPoints)
        {
            if (point.path == conversion.path)
            {
                //point already there, we're good
                return;
            }
        }

        conversionPoints.Add(conversion);
    }

    public CustomModelPivotOffset GetPivotOffsetForPoint(ModelInternalPath point)
    {
        foreach (CustomModelPivotOffset offset in pivotOffsets)
        {
            if (offset.path == point)
            {
                return offset;
            }
        }
        return null;
    }

    public void SetPivotOffsetForPoint(ModelInternalPath point, Vector3 position, Quaternion rotation)
    {
        CustomModelPivotOffset pivotOffset = GetPivotOffsetForPoint(point);
        // A zero position with identity rotation means no offset, so the entry is dropped instead
        // of stored. Any other value creates or updates the single entry for that path.
        if (position == Vector3.zero && rotation == Quaternion.identity)
        {
            if(pivotOffset != null)
            {
                pivotOffsets.Remove(pivotOffset);
            }
        }
        else
        {
            if (pivotOffset == null)
            {
                pivotOffset = new CustomModelPivotOffset(point, position, rotation);
                pivotOffsets.Add(pivotOffset);
            }

            pivotOffset.positionOffset = position;
            pivotOffset.rotationOffset = rotation;
        }
    }

    /// <summary>
    /// Only the first match is removed, which is enough because AddConversion keeps one entry per
    /// path.
    /// </summary>
    public void RemoveConversion(ModelInternalPath path)
    {
        ConversionPoint conversionPointToRemove = null;
        foreach (var point in conversionPoints)
        {
            if (point.path == path)
            {
                conversionPointToRemove = point;
                break;
            }
        }

        if (conversionPointToRemove != null)
        {
            conversionPoints.Remove(conversionPointToRemove);
        }
    }
}
