using System;
using System.Collections.Generic;

/// <summary>
/// Finds animatables whose movement is overridden by others: one driven by another animatable
/// (a joint moved by a pose, a motor moved by its joint), or one of several siblings that share
/// hardware (joints on the same motor), where only the first is kept.
/// </summary>
public static class ObscuredAnimatableUtility
{
    /// <summary>
    /// The first other animatable of the list that drives this one, or null when none does.
    /// </summary>
    public static IAnimatable GetAnimatableThatObscuresAnimatable(IAnimatable animatable, List<IAnimatable> allAnimatables)
    {
        if (animatable == null || allAnimatables == null)
        {
            return null;
        }
        foreach (IAnimatable other in allAnimatables)
        {
            if (other == null || other == animatable || other.GetAnimatableDriver() == null)
            {
                continue;
            }
            if (other.GetAnimatableDriver().GetAllSubAnimatables(false, true).Contains(animatable))
            {
                return other;
            }
        }
        return null;
    }

    /// <summary>
    /// Item1: the animatables kept, in list order. Item2: those dropped because a sibling earlier in
    /// the list was kept.
    /// </summary>
    public static Tuple<List<IAnimatable>, List<IAnimatable>> GetPreservedAnimatablesAndSiblingObscured(List<IAnimatable> allAnimatables)
    {
        List<IAnimatable> preserved = new List<IAnimatable>();
        List<IAnimatable> obscured = new List<IAnimatable>();
        foreach (IAnimatable animatable in allAnimatables)
        {
            if (animatable == null || preserved.Contains(animatable) || obscured.Contains(animatable))
            {
                continue;
            }
            bool siblingKept = false;
            if (animatable.GetAnimatableDriver() != null)
            {
                foreach (IAnimatable sibling in animatable.GetAnimatableDriver().GetAllSiblingAnimatables())
                {
                    if (preserved.Contains(sibling))
                    {
                        siblingKept = true;
                        break;
                    }
                }
            }
            if (siblingKept)
            {
                obscured.Add(animatable);
            }
            else
            {
                preserved.Add(animatable);
            }
        }
        return new Tuple<List<IAnimatable>, List<IAnimatable>>(preserved, obscured);
    }
}
