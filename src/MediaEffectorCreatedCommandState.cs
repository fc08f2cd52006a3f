/// <summary>
/// Undo step for an imported media track. The effector is kept, so redo brings back the same
/// object (and its keyframe tracks still point at it); its media is loaded again from its path.
/// </summary>
public class MediaEffectorCreatedCommandState : MediaCommandState
{
    public MediaEffectorCreatedCommandState(BotMediaEffector mediaEffector)
    {
        this.mediaEffector = mediaEffector;
    }

    public override void Apply()
    {
        if (!MediaManager.Instance.GetAllMediaEffectors().Contains(mediaEffector))
        {
            MediaManager.Instance.RestoreMediaEffector(mediaEffector, false);
        }
    }

    public override void Revert()
    {
        MediaManager.Instance.RemoveMedia(mediaEffector.mediaPath, false);
    }

    public override string GetName()
    {
        return "Media Created";
    }
}
