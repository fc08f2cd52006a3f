/// <summary>
/// Reports through MouseIn whether the mouse is currently inside.
/// </summary>
public interface IMouseInDetector
{
    bool MouseIn();
}
