using UnityEngine;

/// <summary>
/// Holds the studio's independent selection sets: parts, keyframes, animation tracks, animation
/// markers and blend targets.
/// </summary>
public class StudioSelectionManager : MonoBehaviour
{
    private static StudioSelectionManager _instance;
    public static StudioSelectionManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<StudioSelectionManager>();
            }
            return _instance;
        }
    }

    public SelectionSet PartSelectionSet { get; } = new SelectionSet();
    public SelectionSet KeyframeSelectionSet { get; } = new SelectionSet();
    public SelectionSet AnimationTrackSelectionSet { get; } = new SelectionSet();
    public SelectionSet AnimationMakerSelectionSet { get; } = new SelectionSet();
    public SelectionSet BlendTargetSelectionSet { get; } = new SelectionSet();

    /// <summary>
    /// Drops any running indication and empties every set, as when a project is closed.
    /// </summary>
    public void Clear()
    {
        PartSelectionSet.CancelIndication();
        PartSelectionSet.ClearSelection();
        KeyframeSelectionSet.ClearSelection();
        AnimationTrackSelectionSet.ClearSelection();
        AnimationMakerSelectionSet.ClearSelection();
        BlendTargetSelectionSet.ClearSelection();
    }

    public void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
