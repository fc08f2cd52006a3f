/*
 * Undoable removal of animatables from a target pose, remembering each animatable's driver target
 * so the removal can be undone. Apply deletes them, notifies the UI and jogs each one to its
 * driver's home target. Revert either jogs back to the remembered targets or restores them into
 * the pose, depending on whether the deletion happened during an edit.
 */
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class TargetPoseAnimatableDeletedCommandState : PoseCommandState
{
    /// <summary>
    /// Keys are the removed animatables; values are the targets replayed on Revert.
    /// </summary>
    public Dictionary<IAnimatable, IAnimatableDriverTarget> animatables;
    public bool deletedDuringEdit;
    public TargetPoseAnimatableDeletedCommandState(TargetPose targetPose, Dictionary<IAnimatable, IAnimatableDriverTarget> animatables, bool deletedDuringEdit) : base(targetPose)
    {
        this.animatables = animatables;
        this.deletedDuringEdit = deletedDuringEdit;
    }

    public override void Apply()
    {
        // A fresh key list is built for each call, so each call gets its own list.
        targetPose.DeleteAnimatable(animatables.Keys.ToList(), deletedDuringEdit);
        EventsManager.Instance.SendEvent(new UIEvent_TargetPoseAnimatablesRemoved(targetPose, animatables.Keys.ToList()));
        List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>();
        foreach (var animatable in animatables.Keys)
        {
            targets.Add(animatable.GetAnimatableDriver().GetHomeTarget());
        }
        Jogger.SendJog(new Jogger.JogParams(targets));
    }

    public override bool EffectsSaveState()
    {
        // Deletions made during an edit are reported as not affecting save state.
        return !deletedDuringEdit;
    }

    public override string GetName()
    {
        return "Target Pose Target Part Deleted";
    }

    public override void Revert()
    {
        // During an edit, Revert only jogs back to the stored targets and never calls
        // RestoreAnimatables, so the pose itself is not repopulated.
        if (deletedDuringEdit)
        {
            Jogger.SendJog(new Jogger.JogParams(animatables.Values.ToList()));
            EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(animatables.Values.ToList()));
        }
        else
        {
            targetPose.RestoreAnimatables(animatables);
            EventsManager.Instance.SendEvent(new UIEvent_PoseAnimatablesRestored(animatables.Keys.ToList(), targetPose));
            targetPose.ExpressPose();
        }
    }
}
