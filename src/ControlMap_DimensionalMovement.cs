/*
 * Presents one ControlMap_Movement per dimension as a single control map. Only dimensions the
 * animatable reports as animatable, and that have a sub-map, take part. Resolve and the index
 * methods walk those dimensions in order and number each sub-map's bindings one after another, and
 * every per-binding call is forwarded to the owning sub-map with its local index. GetTarget starts
 * each dimension from the driver's current target and replaces it with live input where an axis
 * exists.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Live control of a dimensional animatable (pose mixer weights, pose blend coordinates, colour
/// channels): one movement sub-map per dimension. Binding indexes run over the sub-maps of the
/// animatable dimensions in order, so with two bindings per sub-map, dimension 1's bindings are 2
/// and 3.
/// </summary>
public class ControlMap_DimensionalMovement : ILiveControlMap
{
    [JsonProperty]
    protected bool live = true;

    [JsonProperty]
    public List<ControlMap_Movement> subMaps = new List<ControlMap_Movement>();

    [JsonProperty]
    public IAnimatable animatable { get; protected set; }

    [JsonIgnore]
    public bool Live { get { return live; } }

    /// <summary>
    /// The sub-maps carry the axes; the dimensional map has none of its own.
    /// </summary>
    [JsonIgnore]
    public ILiveControlAxis liveControlAxis { get { return null; } }

    /// <summary>
    /// Connected while any animatable dimension has a working input; the others hold their value.
    /// </summary>
    [JsonIgnore]
    public bool DeviceConnected
    {
        get
        {
            // A non-null live axis on any animatable sub-map counts as connected. The input's own
            // Connected state is not checked here.
            foreach (var subMap in GetAnimatableSubMaps())
            {
                if (subMap.liveControlAxis != null)
                {
                    return true;
                }
            }
            return false;
        }
    }

    private List<int> GetAnimatableDimensions()
    {
        var dimensions = new List<int>();
        if (animatable is IDimensionalAnimatable dimensional)
        {
            foreach (int dimension in dimensional.GetAnimatableDimensionIndexes())
            {
                // Dimensions past the end of the sub-map list are skipped rather than throwing. A
                // non-dimensional animatable gives an empty list.
                if (dimension < subMaps.Count)
                {
                    dimensions.Add(dimension);
                }
            }
        }
        return dimensions;
    }

    private List<ControlMap_Movement> GetAnimatableSubMaps()
    {
        var maps = new List<ControlMap_Movement>();
        foreach (int dimension in GetAnimatableDimensions())
        {
            maps.Add(subMaps[dimension]);
        }
        return maps;
    }

    /// <summary>
    /// Finds the sub-map and its own binding index for an overall binding index.
    /// </summary>
    private (ControlMap_Movement subMap, int localIndex, int dimension) Resolve(int overallIndex)
    {
        // Example: sub-maps with 2 bindings each at dimensions 0 and 2, with 1 not animatable.
        // Overall index 3 passes dimension 0 (next becomes 2), then lands on dimension 2's local
        // list at position 1.
        int next = 0;
        foreach (int dimension in GetAnimatableDimensions())
        {
            var local = subMaps[dimension].GetAllBindingIndexes(false);
            if (overallIndex < next + local.Count)
            {
                // The local index is the sub-map's own index value at that position, not the
                // position itself.
                return (subMaps[dimension], local[overallIndex - next], dimension);
            }
            next += local.Count;
        }
        // An index past the last binding throws here.
        throw new ArgumentOutOfRangeException(nameof(overallIndex), "No binding " + overallIndex + " on this control map");
    }

    public List<int> GetOverallBindingIndexesForSubmap(ILiveControlMap map)
    {
        var indexes = new List<int>();
        int next = 0;
        foreach (int dimension in GetAnimatableDimensions())
        {
            // All bindings are counted, complete or not, so the numbering matches Resolve.
            int count = subMaps[dimension].GetAllBindingIndexes(false).Count;
            // Compared by reference. A map that is not at an animatable dimension gives an empty
            // list.
            if (subMaps[dimension] == map)
            {
                for (int i = 0; i < count; i++)
                {
                    indexes.Add(next + i);
                }
            }
            next += count;
        }
        return indexes;
    }

    public List<int> GetAllBindingIndexes(bool completeOnly)
    {
        var indexes = new List<int>();
        int next = 0;
        foreach (int dimension in GetAnimatableDimensions())
        {
            // Positions come from the full list, so leaving out an incomplete binding does not
            // shift later numbers. If binding 0 of 2 is incomplete, only 1 is returned.
            var all = subMaps[dimension].GetAllBindingIndexes(false);
            var complete = subMaps[dimension].GetAllBindingIndexes(completeOnly);
            for (int i = 0; i < all.Count; i++)
            {
                if (complete.Contains(all[i]))
                {
                    indexes.Add(next + i);
                }
            }
            next += all.Count;
        }
        return indexes;
    }

    public void InitAsNew(IAnimatable animatable)
    {
        this.animatable = animatable;
        subMaps = new List<ControlMap_Movement>();
        // A non-dimensional animatable gets no sub-maps.
        int dimensions = (animatable as IDimensionalAnimatable)?.GetNumberOfTotalDimensions() ?? 0;
        for (int i = 0; i < dimensions; i++)
        {
            AddDimension();
        }
    }

    public void InitAsRestored()
    {
        foreach (var subMap in subMaps)
        {
            subMap.InitAsRestored();
        }
    }

    public void Dispose()
    {
        foreach (var subMap in subMaps)
        {
            subMap.Dispose();
        }
    }

    public ILiveControlMap Clone()
    {
        var clone = new ControlMap_DimensionalMovement();
        clone.animatable = animatable;
        clone.live = live;
        foreach (var subMap in subMaps)
        {
            // Each sub-map is cloned. The animatable reference is shared with the original.
            clone.subMaps.Add(subMap.Clone() as ControlMap_Movement);
        }
        return clone;
    }

    public ControlMap_Movement AddDimension()
    {
        var subMap = new ControlMap_Movement();
        // The new sub-map is initialized with the whole animatable, not with one dimension.
        subMap.InitAsNew(animatable);
        subMaps.Add(subMap);
        return subMap;
    }

    public ControlMap_Movement RemoveDimension(int index)
    {
        var subMap = subMaps[index];
        subMaps.RemoveAt(index);
        return subMap;
    }

    public void RestoreDimension(ControlMap_Movement subMap, int index)
    {
        // An index past the end appends instead of throwing.
        subMaps.Insert(Math.Min(index, subMaps.Count), subMap);
    }

    /// <summary>
    /// Moves a dimension the way a pose moves in its list: taken out at oldIndex, put in at newIndex.
    /// </summary>
    public void SwapDimension(int oldIndex, int newIndex)
    {
        var subMap = subMaps[oldIndex];
        subMaps.RemoveAt(oldIndex);
        // newIndex is applied after the removal: moving 0 to 2 in [a, b, c] gives [b, c, a].
        subMaps.Insert(newIndex, subMap);
    }

    /// <summary>
    /// Dimensions with a live input take the input's movement; the others keep the current one.
    /// </summary>
    public IAnimatableDriverTarget GetTarget()
    {
        IAnimatableDriver driver = animatable.GetAnimatableDriver();
        var current = driver.GetCurrentTarget() as DimensionalMovementDriverTarget;
        var movements = new List<MovementDriverTarget>();
        // Every sub-map is visited, animatable or not, so the target has one entry per sub-map.
        for (int i = 0; i < subMaps.Count; i++)
        {
            // Starts from the driver's current movement at this index. Uses 0 when there is no
            // dimensional target or it has fewer entries.
            float movement = current != null && i < current.targetMovements.Count ? current.targetMovements[i].targetMovement : 0;
            if (GetAnimatableDimensions().Contains(i) && subMaps[i].liveControlAxis != null)
            {
                var live = subMaps[i].liveControlAxis.GetTarget(driver) as MovementDriverTarget;
                // A live axis whose target is not a MovementDriverTarget is ignored, and the held
                // value stays.
                if (live != null)
                {
                    movement = live.targetMovement;
                }
            }
            movements.Add(new MovementDriverTarget(driver, movement));
        }
        return new DimensionalMovementDriverTarget(driver, movements);
    }

    public IAnimatableDriverTarget GetTargetWithIncrementalOverride(IAnimatableDriverTarget overrideTarget)
    {
        // Incremental axes are moved to the override's start first, so the following GetTarget
        // reads from there.
        RetargetSubMaps(overrideTarget);
        return GetTarget();
    }

    private void RetargetSubMaps(IAnimatableDriverTarget overrideTarget)
    {
        if (overrideTarget is DimensionalMovementDriverTarget dimensionalOverride)
        {
            // Only indexes present in both lists are touched, and non-incremental axes are left
            // alone.
            for (int i = 0; i < subMaps.Count && i < dimensionalOverride.targetMovements.Count; i++)
            {
                if (subMaps[i].liveControlAxis != null && subMaps[i].liveControlAxis.IsIncremental())
                {
                    subMaps[i].liveControlAxis.RetargetToOverrideStartIfAppropriate(dimensionalOverride.targetMovements[i]);
                }
            }
        }
    }

    public string GetBindingDimensionName(int bindingIndex)
    {
        var resolved = Resolve(bindingIndex);
        string name = (animatable as IDimensionalAnimatable).GetDimensionDescription(resolved.dimension);
        string subName = resolved.subMap.GetBindingDimensionName(resolved.localIndex);
        // The dimension description and the sub-map's name are joined by a space. An empty sub-map
        // name leaves only the dimension description.
        return string.IsNullOrEmpty(subName) ? name : name + " " + subName;
    }

    public string GetBindingDisplayName(int bindingIndex)
    {
        var resolved = Resolve(bindingIndex);
        return resolved.subMap.GetBindingDisplayName(resolved.localIndex);
    }

    public void HandleDeviceStateChanged()
    {
        foreach (var subMap in subMaps)
        {
            subMap.HandleDeviceStateChanged();
        }
    }

    public void SetLive()
    {
        live = true;
        // The event is sent even when live already had this value.
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapLiveChanged(this));
    }

    public void SetNotLive()
    {
        live = false;
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapLiveChanged(this));
    }

    public bool BindingConnected(int bindingIndex)
    {
        var resolved = Resolve(bindingIndex);
        return resolved.subMap.BindingConnected(resolved.localIndex);
    }

    public void BeginSignalOnInput(Action onInput)
    {
        if (!live)
        {
            return;
        }
        // Only animatable dimensions start signalling, while EndSignalOnInput stops every sub-map.
        foreach (var subMap in GetAnimatableSubMaps())
        {
            subMap.BeginSignalOnInput(onInput);
        }
    }

    public void EndSignalOnInput()
    {
        foreach (var subMap in subMaps)
        {
            subMap.EndSignalOnInput();
        }
    }

    public List<LiveInputUtilities.ControlValueType> GetExclusiveControlTypesForRebindIfAny(int bindingIndex)
    {
        var resolved = Resolve(bindingIndex);
        return resolved.subMap.GetExclusiveControlTypesForRebindIfAny(resolved.localIndex);
    }

    public void RecieveInputProvider(IControlMapInputProvider inputProvider, int bindingIndex)
    {
        var resolved = Resolve(bindingIndex);
        resolved.subMap.RecieveInputProvider(inputProvider, resolved.localIndex);
    }

    public IControlMapInputProvider GetInputProviderAtBindingIndex(int bindingIndex)
    {
        var resolved = Resolve(bindingIndex);
        return resolved.subMap.GetInputProviderAtBindingIndex(resolved.localIndex);
    }

    public bool BoundToMediaEffector(BotMediaEffector effector)
    {
        foreach (var subMap in subMaps)
        {
            if (subMap.BoundToMediaEffector(effector))
            {
                return true;
            }
        }
        return false;
    }

    public void InitializeForRecordingWillBegin(IAnimatableDriverTarget overrideStartTarget, long? expectedRecordingTime)
    {
        // Each sub-map gets the override entry at its own index. It gets null when the override is
        // missing, of another type, or too short.
        var dimensionalOverride = overrideStartTarget as DimensionalMovementDriverTarget;
        for (int i = 0; i < subMaps.Count; i++)
        {
            IAnimatableDriverTarget subOverride = null;
            if (dimensionalOverride != null && i < dimensionalOverride.targetMovements.Count)
            {
                subOverride = dimensionalOverride.targetMovements[i];
            }
            subMaps[i].InitializeForRecordingWillBegin(subOverride, expectedRecordingTime);
        }
    }

    public void FinalizeAtRecordingEnd()
    {
        foreach (var subMap in subMaps)
        {
            subMap.FinalizeAtRecordingEnd();
        }
    }

    public ILiveControlAxisSerializedConfiguration GetCachedControlAxisSerializedConfiguration()
    {
        // Always null for the dimensional map.
        return null;
    }
}
