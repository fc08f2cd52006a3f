/// <summary>
/// Undo step for relinking a media track to another file. The old path is read at construction,
/// so build it before the effector changes; newPath is set by the caller. Each step reloads the
/// media through its provider, which sends the path changed event once the file is loaded.
/// </summary>
public class MediaEffectorPathChangedCommandState : MediaCommandState
{
    public MediaPath oldPath;
    public MediaPath newPath;

    public MediaEffectorPathChangedCommandState(BotMediaEffector mediaEffector)
    {
        this.mediaEffector = mediaEffector;
        oldPath = mediaEffector.mediaPath;
        newPath = oldPath;
    }

    public override void Apply()
    {
        mediaEffector.MediaProvider.UpdateMediaPath(mediaEffector.mediaPath, newPath, false, null);
    }

    public override void Revert()
    {
        mediaEffector.MediaProvider.UpdateMediaPath(mediaEffector.mediaPath, oldPath, false, null);
    }

    public override bool IsEquivilent()
    {
        return oldPath == newPath;
    }

    public override string GetName()
    {
        return "Media Path Changed";
    }
}
