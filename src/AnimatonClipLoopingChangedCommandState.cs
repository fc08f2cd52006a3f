using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

/// <summary>
/// Undo step for a clip's loop flag. Made after the flag was set to loop, so the old value is its
/// opposite.
/// </summary>
public class AnimatonClipLoopingChangedCommandState : AnimationCommandState
{
    public BotAnimationClip clip;
    public bool loop;

    public AnimatonClipLoopingChangedCommandState(BotAnimationClip clip, bool loop)
    {
        this.clip = clip;
        this.loop = loop;
    }

    public override void Apply()
    {
        clip.loop = loop;
    }

    public override void Revert()
    {
        clip.loop = !loop;
    }

    public override bool IsEquivilent()
    {
        return clip == null;
    }

    public override string GetName()
    {
        return "Animation Clip Looping";
    }
}
