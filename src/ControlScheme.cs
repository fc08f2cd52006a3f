using System.Collections.Generic;
using Newtonsoft.Json;
using JalveVio.Bottango.Articulation;
using UnityEngine;

/// <summary>
/// A named set of live control maps, with the settings for how a recording with them behaves.
/// </summary>
public class ControlScheme
{
    public enum ControlSchemeType
    {
        LiveAnimation,
        Snapshot
    }

    public enum CaptureBehavior
    {
        OnEnterRecord,
        OnFirstInput,
        Rehersal
    }

    public enum PrePostRecordingBehavior
    {
        StopAnimation,
        ShowInput,
        PlayAnimation
    }

    public const float CURVE_FIT_ERROR_DEFAULT = 0.035f;
    public const int BLEND_FRAMES_DEFAULT = 15;

    public string name;
    public bool lastSelected;
    public ControlSchemeType controlSchemeType = ControlSchemeType.LiveAnimation;
    public CaptureBehavior captureBehavior = CaptureBehavior.OnEnterRecord;
    public bool blendInOut;
    public float curveFitError = CURVE_FIT_ERROR_DEFAULT;
    public int blendInFrames = BLEND_FRAMES_DEFAULT;
    public int blendOutFrames = BLEND_FRAMES_DEFAULT;

    [JsonProperty]
    private PrePostRecordingBehavior prePostRecordingBehavior = PrePostRecordingBehavior.ShowInput;
    [JsonProperty]
    private List<ILiveControlMap> controlMaps = new List<ILiveControlMap>();

    /// <summary>
    /// The behaviour in effect: a snapshot stops the animation around the recording, and a blended
    /// live recording plays it so there is something to blend with.
    /// </summary>
    [JsonIgnore]
    public PrePostRecordingBehavior SchemePrePostRecordingBehavior
    {
        get
        {
            if (controlSchemeType == ControlSchemeType.Snapshot)
            {
                return PrePostRecordingBehavior.StopAnimation;
            }
            if (blendInOut)
            {
                return PrePostRecordingBehavior.PlayAnimation;
            }
            return prePostRecordingBehavior;
        }
    }

    public ControlScheme(string name)
    {
        this.name = name;
    }

    [JsonConstructor]
    private ControlScheme()
    {
    }

    public void SetPrePostRecordingBehavior(PrePostRecordingBehavior behavior)
    {
        prePostRecordingBehavior = behavior;
        StudioSaveLoad.SetSaveStateDirty();
    }

    /// <summary>
    /// Blend-in and blend-out lengths in frames, or null when the scheme does not blend.
    /// </summary>
    public Vector2Int? GetBlendTime()
    {
        if (!blendInOut)
        {
            return null;
        }
        return new Vector2Int(blendInFrames, blendOutFrames);
    }

    /// <summary>
    /// With includeNotLive false, maps switched off by the user are left out. The list is a copy.
    /// </summary>
    public List<ILiveControlMap> GetControlMaps(bool includeNotLive = true)
    {
        List<ILiveControlMap> maps = new List<ILiveControlMap>();
        foreach (var map in controlMaps)
        {
            if (includeNotLive || map.Live)
            {
                maps.Add(map);
            }
        }
        return maps;
    }

    public ILiveControlMap GetControlMapForAnimatable(IAnimatable animatable)
    {
        foreach (var map in controlMaps)
        {
            if (map.animatable == animatable)
            {
                return map;
            }
        }
        return null;
    }

    public int GetIndexOfControlmap(ILiveControlMap map)
    {
        return controlMaps.IndexOf(map);
    }

    /// <summary>
    /// A negative or out of range index appends the map.
    /// </summary>
    public void RegisterControlMap(ILiveControlMap map, int index = -1)
    {
        if (map == null || controlMaps.Contains(map))
        {
            return;
        }
        if (index < 0 || index > controlMaps.Count)
        {
            controlMaps.Add(map);
        }
        else
        {
            controlMaps.Insert(index, map);
        }
        StudioSaveLoad.SetSaveStateDirty();
    }

    /// <summary>
    /// The map is only taken out, not disposed, so undo can register it again.
    /// </summary>
    public void DeregisterControlMap(ILiveControlMap map)
    {
        if (controlMaps.Remove(map))
        {
            StudioSaveLoad.SetSaveStateDirty();
        }
    }

    public void DeregisterControlMap(IAnimatable animatable)
    {
        DeregisterControlMap(GetControlMapForAnimatable(animatable));
    }

    /// <summary>
    /// Maps whose animatable is covered by the animatable of another map of this scheme (for
    /// example a joint driven by a pose that is also mapped) cannot record.
    /// </summary>
    public List<ILiveControlMap> GetObscuredControlMaps()
    {
        List<IAnimatable> allAnimatables = new List<IAnimatable>();
        foreach (var map in controlMaps)
        {
            if (map.animatable != null)
            {
                allAnimatables.Add(map.animatable);
            }
        }

        List<ILiveControlMap> obscured = new List<ILiveControlMap>();
        foreach (var map in controlMaps)
        {
            if (map.animatable != null && ObscuredAnimatableUtility.GetAnimatableThatObscuresAnimatable(map.animatable, allAnimatables) != null)
            {
                obscured.Add(map);
            }
        }
        return obscured;
    }

    public void HandleDeviceStateChange()
    {
        foreach (var map in controlMaps)
        {
            map.HandleDeviceStateChanged();
        }
    }

    /// <summary>
    /// Each live map starts from the override target for its animatable, if one is given.
    /// </summary>
    public void InitializeForRecordingWillBegin(List<IAnimatableDriverTarget> overrideStartTargets, long? expectedRecordingTime)
    {
        foreach (var map in GetControlMaps(false))
        {
            IAnimatableDriverTarget overrideStart = null;
            if (overrideStartTargets != null)
            {
                foreach (var target in overrideStartTargets)
                {
                    if (target.GetAnimatableDriver() != null && target.GetAnimatableDriver().GetAnimatable() == map.animatable)
                    {
                        overrideStart = target;
                        break;
                    }
                }
            }
            map.InitializeForRecordingWillBegin(overrideStart, expectedRecordingTime);
        }
    }

    public void FinalizeAtRecordingEnd()
    {
        foreach (var map in GetControlMaps(false))
        {
            map.FinalizeAtRecordingEnd();
        }
    }

    /// <summary>
    /// True when a live map listens to a microphone, so the recording captured audio.
    /// </summary>
    public bool AudioWasRecorded()
    {
        foreach (var map in GetControlMaps(false))
        {
            if (!map.DeviceConnected)
            {
                continue;
            }
            foreach (int bindingIndex in map.GetAllBindingIndexes(true))
            {
                if (map.GetInputProviderAtBindingIndex(bindingIndex) is ControlMapInputProvider_Audio audio && audio.useMicrophone)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void InitAsRestored()
    {
        foreach (var map in controlMaps)
        {
            map.InitAsRestored();
        }
    }

    /// <summary>
    /// Drops maps without an animatable, or whose animatable is a part that is not in the project.
    /// Returns true when something was removed.
    /// </summary>
    public bool Sanitize(List<Part> parts)
    {
        int removed = controlMaps.RemoveAll(map => map == null || map.animatable == null
            || (map.animatable is Part part && !parts.Contains(part)));
        return removed > 0;
    }

    /// <summary>
    /// The copy gets its own clones of every map and is not marked as last selected.
    /// </summary>
    public ControlScheme Clone()
    {
        ControlScheme clone = new ControlScheme(name + " Copy");
        clone.controlSchemeType = controlSchemeType;
        clone.captureBehavior = captureBehavior;
        clone.blendInOut = blendInOut;
        clone.curveFitError = curveFitError;
        clone.blendInFrames = blendInFrames;
        clone.blendOutFrames = blendOutFrames;
        clone.prePostRecordingBehavior = prePostRecordingBehavior;
        foreach (var map in controlMaps)
        {
            clone.controlMaps.Add(map.Clone());
        }
        return clone;
    }
}
