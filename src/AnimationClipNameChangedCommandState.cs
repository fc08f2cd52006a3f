/*
 * Records a clip's name before and after a rename so the change can be applied and reverted. Each
 * direction writes the name onto the clip and sends a name-changed UI event for views showing the
 * clip. A rename to the same name counts as no change.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for renaming a clip.
/// </summary>
public class AnimationClipNameChangedCommandState : AnimationCommandState
{
    public string oldName;
    public string newName;
    public BotAnimationClip clip;

    public AnimationClipNameChangedCommandState(string oldName, string newName, BotAnimationClip clip)
    {
        this.oldName = oldName;
        this.newName = newName;
        this.clip = clip;
    }

    public override void Apply()
    {
        SetName(newName);
    }

    public override void Revert()
    {
        SetName(oldName);
    }

    private void SetName(string name)
    {
        clip.name = name;
        EventsManager.Instance.SendEvent(new UIEvent_AnimationClipNameChanged(clip));
    }

    public override bool IsEquivilent()
    {
        return oldName == newName;
    }

    public override string GetName()
    {
        return "Animation Clip Name";
    }
}
