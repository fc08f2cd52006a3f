/*
 * Groups one MovementKeyframeEditedCommandState per keyframe so that several dimensions edited
 * together undo and redo as one step. Recapture, Apply and the equivalence check go to the members
 * in list order, and Revert goes in reverse. The group is equivalent only when every member is, so
 * an empty group counts as equivalent.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Undo step for the keyframes of several dimensions of one dimensional track edited together
/// (a colour, a blend or a mixer pose), recorded as one movement edit per keyframe.
/// </summary>
public class DimensionalKeyframeEditedCommandState : KeyframeEditedCommandState
{
    public List<MovementKeyframeEditedCommandState> keyframeCommandStates = new List<MovementKeyframeEditedCommandState>();

    public DimensionalKeyframeEditedCommandState(List<MovementKeyframe> keyframes)
    {
        foreach (MovementKeyframe keyframe in keyframes)
        {
            // Members follow the order of the given keyframes, which sets the order of Apply and
            // of GetKeyframes.
            keyframeCommandStates.Add(new MovementKeyframeEditedCommandState(keyframe));
        }
    }

    public override void Recapture()
    {
        foreach (MovementKeyframeEditedCommandState commandState in keyframeCommandStates)
        {
            commandState.Recapture();
        }
    }

    public override void Apply()
    {
        foreach (MovementKeyframeEditedCommandState commandState in keyframeCommandStates)
        {
            commandState.Apply();
        }
    }

    public override void Revert()
    {
        // Last to first, so members are undone in the opposite order to Apply.
        for (int i = keyframeCommandStates.Count - 1; i >= 0; i--)
        {
            keyframeCommandStates[i].Revert();
        }
    }

    public override bool IsEquivilent()
    {
        foreach (MovementKeyframeEditedCommandState commandState in keyframeCommandStates)
        {
            // Stops at the first member whose keyframe changed.
            if (!commandState.IsEquivilent())
            {
                return false;
            }
        }
        return true;
    }

    public override List<BotKeyframe> GetKeyframes()
    {
        List<BotKeyframe> keyframes = new List<BotKeyframe>();
        foreach (MovementKeyframeEditedCommandState commandState in keyframeCommandStates)
        {
            keyframes.Add(commandState.keyframe);
        }
        return keyframes;
    }

    public override string GetName()
    {
        return "Dimensional Keyframe Edited";
    }
}
