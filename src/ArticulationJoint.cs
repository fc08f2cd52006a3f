using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A joint that moves its children along or around one local axis between two offsets from its
/// home. Its 0 to 1 movement can be driven by a linked motor and belongs to a physics chain node
/// when simulated.
/// </summary>
public class ArticulationJoint : Part, IAnimatable
{
    public enum AxisType
    {
        PosX,
        PosY,
        PosZ,
        RotX,
        RotY,
        RotZ
    }

    /// <summary>
    /// Which of the joint's values an edit changes: its home, or one end of its travel.
    /// </summary>
    public enum OffsetType
    {
        Home,
        Minimum,
        Maximum
    }

    public AxisType axis = AxisType.RotY;
    /// <summary>
    /// Ends of travel measured from home along the axis (units for position axes, degrees for
    /// rotation axes). Minimum may exceed maximum for a reversed joint.
    /// </summary>
    public float offsetMin = -45f;
    public float offsetMax = 45f;

    public MotorJointLink motorLink;

    [JsonIgnore]
    public PhysicsChainNode associatedNode;

    [JsonIgnore]
    private ArticulationJointAnimatableDriver animatableDriver;

    public bool IsRotation
    {
        get => axis == AxisType.RotX || axis == AxisType.RotY || axis == AxisType.RotZ;
    }

    public Vector3 GetAxisVector()
    {
        switch (axis)
        {
            case AxisType.PosX:
            case AxisType.RotX:
                return Vector3.right;
            case AxisType.PosZ:
            case AxisType.RotZ:
                return Vector3.forward;
            default:
                return Vector3.up;
        }
    }

    #region Setup
    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        Color = new Color(0.4f, 0.8f, 0.4f);
        Size = Vector3.one;
        animatableDriver = new ArticulationJointAnimatableDriver(this);
    }

    public override void InitAsRestored()
    {
        base.InitAsRestored();
        if (animatableDriver == null)
        {
            animatableDriver = new ArticulationJointAnimatableDriver(this);
        }
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<ArticulationJointView>();

        if (Name == string.Empty)
        {
            Name = "Joint";
        }

        base.AttachView(instantiatedView, arguments);
    }

    public override Part CreateDuplicate()
    {
        return new ArticulationJoint();
    }

    /// <summary>
    /// The clone gets the axis and travel; motor links and chain membership stay with the source.
    /// </summary>
    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);

        ArticulationJoint joint = clone as ArticulationJoint;
        joint.axis = axis;
        joint.offsetMin = offsetMin;
        joint.offsetMax = offsetMax;
    }

    /// <summary>
    /// Drops a motor link whose motor is no longer in the project.
    /// </summary>
    public override bool Sanitize(List<Part> allProjectParts, List<BotAnimationClip> projectAnimationClips)
    {
        if (motorLink != null && (motorLink.motor == null || !allProjectParts.Contains(motorLink.motor)))
        {
            LogManager.Instance.LogWarning("Sanitize joint motor link " + Name);
            motorLink = null;
            return true;
        }
        return false;
    }
    #endregion Setup

    #region Offsets
    /// <summary>
    /// Sets one end of travel; a Home value moves the home by that amount along the axis and
    /// keeps the ends of travel where they were.
    /// </summary>
    public void ModifyOffset(float value, OffsetType offsetType)
    {
        switch (offsetType)
        {
            case OffsetType.Minimum:
                offsetMin = value;
                break;
            case OffsetType.Maximum:
                offsetMax = value;
                break;
            case OffsetType.Home:
                if (IsRotation)
                {
                    HomeLocalRotation = HomeLocalRotation * Quaternion.AngleAxis(value, GetAxisVector());
                }
                else
                {
                    HomeLocalPosition = HomeLocalPosition + HomeLocalRotation * (GetAxisVector() * value);
                }
                offsetMin -= value;
                offsetMax -= value;
                break;
        }

        if (animatableDriver != null && partView != null)
        {
            animatableDriver.ExpressTarget(animatableDriver.GetCurrentTarget());
        }
    }

    /// <summary>
    /// The 0 to 1 movement of home: from the linked motor when there is one, otherwise where the
    /// zero offset lies between the ends of travel.
    /// </summary>
    public float GetHomeMovement()
    {
        if (motorLink != null && motorLink.motor != null)
        {
            return motorLink.GetHomeMovement();
        }
        if (Mathf.Approximately(offsetMin, offsetMax))
        {
            return 0.5f;
        }
        return Mathf.InverseLerp(offsetMin, offsetMax, 0f);
    }
    #endregion Offsets

    #region Motor link
    public void AddMotorJointLink(MotorJointLink link)
    {
        motorLink = link;
    }

    public void RemoveJointLink()
    {
        motorLink = null;
    }

    /// <summary>
    /// The other joints driven by the same motor.
    /// </summary>
    public List<ArticulationJoint> GetSiblings()
    {
        List<ArticulationJoint> siblings = new List<ArticulationJoint>();
        if (motorLink == null || motorLink.motor == null)
        {
            return siblings;
        }

        foreach (MotorJointLink link in motorLink.motor.jointLinks)
        {
            if (link.articulationJoint != null && link.articulationJoint != this && !siblings.Contains(link.articulationJoint))
            {
                siblings.Add(link.articulationJoint);
            }
        }
        return siblings;
    }
    #endregion Motor link

    #region Animatable
    public IAnimatableDriver GetAnimatableDriver()
    {
        if (animatableDriver == null)
        {
            animatableDriver = new ArticulationJointAnimatableDriver(this);
        }
        return animatableDriver;
    }

    public BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        return new MovementAnimationTrack(this, parentClip, false);
    }

    public ILiveControlMap CreateNewControlMap()
    {
        ControlMap_Movement map = new ControlMap_Movement();
        (map as ILiveControlMap).InitAsNew(this);
        return map;
    }
    #endregion Animatable
}
