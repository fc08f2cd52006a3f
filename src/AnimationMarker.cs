/*
 * Holds a frame number and title for a marker on an animation track, and can copy itself.
 */
using UnityEngine;
using JalveVio.Bottango.Articulation;

[System.Serializable]
public class AnimationMarker : ISelectable
{
    public int frame;
    public string title;
    public BotAnimationTrack parentTrack;

    public AnimationMarker()
    {
        
    }

    public AnimationMarker(int frame, BotAnimationTrack parentTrack)
    {
        this.frame = frame;
        this.parentTrack = parentTrack;
    }

    /// <summary>
    /// The copy carries the frame and parent track but not the title.
    /// </summary>
    public AnimationMarker Clone()
    {
        return new AnimationMarker(frame, parentTrack);
    }
}
