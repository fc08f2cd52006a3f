using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A saved set of driver targets, one per animatable, that pose blends and mixers weigh together.
/// While the pose is being set, changes go to a working copy that is kept or discarded at the end.
/// </summary>
public class TargetPose : Part
{
    // Kept as two parallel lists so the animatables serialize as references.
    [JsonProperty]
    private List<IAnimatable> poseAnimatables = new List<IAnimatable>();
    [JsonProperty]
    private List<IAnimatableDriverTarget> poseTargets = new List<IAnimatableDriverTarget>();

    [JsonIgnore]
    private Dictionary<IAnimatable, IAnimatableDriverTarget> workingPose = null;

    [JsonIgnore]
    public bool SettingPose
    {
        get => workingPose != null;
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<TargetPoseView>();

        if (Name == string.Empty)
        {
            Name = "Target Pose";
        }

        base.AttachView(instantiatedView, arguments);
    }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        Color = new Color(0.3f, 0.75f, 0.95f);
        Size = Vector3.one;
    }

    public override void InitAsRestored()
    {
        base.InitAsRestored();
        RebuildTargets();
    }

    public override void OnProjectLoaded()
    {
        base.OnProjectLoaded();
        RebuildTargets();
    }

    private void RebuildTargets()
    {
        for (int i = 0; i < poseAnimatables.Count && i < poseTargets.Count; i++)
        {
            if (poseAnimatables[i] != null && poseTargets[i] != null && poseAnimatables[i].GetAnimatableDriver() != null)
            {
                poseTargets[i].RebuildAfterDesierialization(poseAnimatables[i].GetAnimatableDriver());
            }
        }
    }

    public override bool CanBeParent()
    {
        return false;
    }

    #region Pose data
    private Dictionary<IAnimatable, IAnimatableDriverTarget> GetSavedPose()
    {
        Dictionary<IAnimatable, IAnimatableDriverTarget> pose = new Dictionary<IAnimatable, IAnimatableDriverTarget>();
        for (int i = 0; i < poseAnimatables.Count && i < poseTargets.Count; i++)
        {
            if (poseAnimatables[i] != null && !pose.ContainsKey(poseAnimatables[i]))
            {
                pose.Add(poseAnimatables[i], poseTargets[i]);
            }
        }
        return pose;
    }

    private void SetSavedPose(Dictionary<IAnimatable, IAnimatableDriverTarget> pose)
    {
        poseAnimatables = pose.Keys.ToList();
        poseTargets = pose.Values.ToList();
    }

    /// <summary>
    /// A copy of the pose: the working copy while the pose is being set and includeInvisibleFilters
    /// is true, the saved pose otherwise.
    /// </summary>
    public Dictionary<IAnimatable, IAnimatableDriverTarget> GetCurrentPose(bool includeInvisibleFilters = true)
    {
        if (includeInvisibleFilters && workingPose != null)
        {
            return new Dictionary<IAnimatable, IAnimatableDriverTarget>(workingPose);
        }
        return GetSavedPose();
    }

    public bool PoseHasTargets(bool includeInvisibleFilters)
    {
        return GetCurrentPose(includeInvisibleFilters).Count > 0;
    }

    /// <summary>
    /// Null when the animatable is not part of the pose.
    /// </summary>
    public IAnimatableDriverTarget GetTargetForAnimatable(IAnimatable animatable, bool includeInvisibleFilters = false)
    {
        Dictionary<IAnimatable, IAnimatableDriverTarget> pose = GetCurrentPose(includeInvisibleFilters);
        return animatable != null && pose.TryGetValue(animatable, out IAnimatableDriverTarget target) ? target : null;
    }
    #endregion Pose data

    #region Setting
    /// <summary>
    /// Starts a working copy of the saved pose; with expressPose the parts are jogged to it.
    /// </summary>
    public void StartSettingPose(bool expressPose)
    {
        workingPose = GetSavedPose();
        if (expressPose)
        {
            ExpressPose();
        }
    }

    /// <summary>
    /// Sets or replaces the targets of the given animatables in the working copy, or in the saved
    /// pose when no setting is in progress.
    /// </summary>
    public void ProcessTargets(Dictionary<IAnimatable, IAnimatableDriverTarget> targets)
    {
        Dictionary<IAnimatable, IAnimatableDriverTarget> pose = workingPose ?? GetSavedPose();
        foreach (KeyValuePair<IAnimatable, IAnimatableDriverTarget> pair in targets)
        {
            if (pair.Key == null || pair.Value == null)
            {
                continue;
            }
            pose[pair.Key] = pair.Value.Clone();
        }
        if (workingPose == null)
        {
            SetSavedPose(pose);
        }
    }

    /// <summary>
    /// Ends the setting; save keeps the working copy as the pose, otherwise it is dropped.
    /// </summary>
    public void EndSettingPose(bool save)
    {
        if (save && workingPose != null)
        {
            SetSavedPose(workingPose);
        }
        workingPose = null;
    }

    /// <summary>
    /// Jogs every animatable of the pose to its target.
    /// </summary>
    public void ExpressPose()
    {
        List<IAnimatableDriverTarget> targets = GetCurrentPose(true).Values.Where(t => t != null).Select(t => t.Clone()).ToList();
        if (targets.Count == 0)
        {
            return;
        }
        Jogger.SendJog(new Jogger.JogParams(targets));
    }

    /// <summary>
    /// Removes animatables from the working copy; unless createUndoState is set (a removal that
    /// only concerns the running edit) they also leave the saved pose.
    /// </summary>
    public void DeleteAnimatable(List<IAnimatable> animatables, bool createUndoState)
    {
        if (workingPose != null)
        {
            foreach (IAnimatable animatable in animatables)
            {
                workingPose.Remove(animatable);
            }
        }

        if (!createUndoState)
        {
            Dictionary<IAnimatable, IAnimatableDriverTarget> saved = GetSavedPose();
            foreach (IAnimatable animatable in animatables)
            {
                saved.Remove(animatable);
            }
            SetSavedPose(saved);
        }
    }

    public void RestoreAnimatables(Dictionary<IAnimatable, IAnimatableDriverTarget> animatables)
    {
        Dictionary<IAnimatable, IAnimatableDriverTarget> saved = GetSavedPose();
        foreach (KeyValuePair<IAnimatable, IAnimatableDriverTarget> pair in animatables)
        {
            saved[pair.Key] = pair.Value;
            if (workingPose != null)
            {
                workingPose[pair.Key] = pair.Value;
            }
        }
        SetSavedPose(saved);
    }
    #endregion Setting

    #region Duplication
    public override Part CreateDuplicate()
    {
        return new TargetPose();
    }

    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);

        TargetPose pose = clone as TargetPose;
        pose.poseAnimatables = new List<IAnimatable>(poseAnimatables);
        pose.poseTargets = poseTargets.Select(t => t == null ? null : t.Clone()).ToList();
    }

    /// <summary>
    /// Points targets of duplicated parts at their clones, so a duplicated hierarchy keeps its own
    /// pose.
    /// </summary>
    public void RemapAnimatablesAfterClone(Dictionary<Part, Part> oldPartsToNewParts)
    {
        for (int i = 0; i < poseAnimatables.Count && i < poseTargets.Count; i++)
        {
            if (poseAnimatables[i] is Part oldPart && oldPartsToNewParts.TryGetValue(oldPart, out Part newPart) && newPart is IAnimatable newAnimatable)
            {
                poseAnimatables[i] = newAnimatable;
                if (poseTargets[i] != null)
                {
                    poseTargets[i] = poseTargets[i].Clone();
                    poseTargets[i].RebuildAfterDesierialization(newAnimatable.GetAnimatableDriver());
                }
            }
        }
    }
    #endregion Duplication

    public override bool Sanitize(List<Part> allProjectParts, List<BotAnimationClip> projectAnimationClips)
    {
        bool changed = false;
        for (int i = poseAnimatables.Count - 1; i >= 0; i--)
        {
            bool missingPart = poseAnimatables[i] is Part part && !allProjectParts.Contains(part);
            if (poseAnimatables[i] == null || i >= poseTargets.Count || poseTargets[i] == null || missingPart)
            {
                poseAnimatables.RemoveAt(i);
                if (i < poseTargets.Count)
                {
                    poseTargets.RemoveAt(i);
                }
                changed = true;
            }
        }
        return changed;
    }
}
