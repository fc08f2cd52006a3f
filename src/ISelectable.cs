/// <summary>
/// Marker for anything a SelectionSet can hold: parts, keyframes, tracks, markers, poses.
/// </summary>
public interface ISelectable
{
}
