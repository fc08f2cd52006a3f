using TMPro;
using UnityEngine;

#nullable enable

/// <summary>
/// The element of an animation track cell that is expanded, used for articulation joint tracks
/// </summary>
public class AnimationTrackJointSubcell : AnimationTrackBaseSubcell
{
    /// <summary>
    /// The joint this records represents
    /// </summary>
    private ArticulationJoint joint = null!;

    /// <summary>
    /// Text containing the name of the joint
    /// </summary>
    [SerializeField] TextMeshProUGUI nameText = null!;

    /// <summary>
    /// Text containing the current offset along the joint axis
    /// </summary>
    [SerializeField] TextMeshProUGUI offsetText = null!;

    /// <summary>
    /// has the data record has been configured yet
    /// </summary>
    private bool configured = false;

    public void Configure(ArticulationJoint joint)
    {
        configured = true;
        this.joint = joint;
        nameText.text = joint.Name;
    }

    private void Update()
    {
        if (!configured)
            return;

        // Shows the joint offset for the current movement, refreshed every frame.
        float movementForJogTarget = (joint.GetAnimatableDriver() as ArticulationJointAnimatableDriver)!.GetOffsetForCurrentMovement();

        string offsetString = string.Empty;

        switch (joint.axis)
        {
            case ArticulationJoint.AxisType.PosX:
                offsetString = "Pos <color=#e1000088>X</color>: ";
                break;
            case ArticulationJoint.AxisType.PosY:
                offsetString = "Pos <color=#c5b00088>Y</color>: ";
                break;
            case ArticulationJoint.AxisType.PosZ:
                offsetString = "Pos <color=#2B36B788>Z</color>: ";
                break;
            case ArticulationJoint.AxisType.RotX:
                offsetString = "Rot <color=#e1000088>X</color>: ";
                break;
            case ArticulationJoint.AxisType.RotY:
                offsetString = "Rot <color=#c5b00088>Y</color>: ";
                break;
            case ArticulationJoint.AxisType.RotZ:
                offsetString = "Rot <color=#2B36B788>Z</color>: ";
                break;
        }

        //sign
        if (movementForJogTarget >= 0)
            offsetString += "+";
        else
            offsetString += "-";

        //the value
        offsetString += Mathf.Abs(movementForJogTarget).ToString("F2");

        offsetText.text = offsetString;

    }
}
