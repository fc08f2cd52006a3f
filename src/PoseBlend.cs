/*
 * Stores a pose blend: a list of weight points, each pairing a TargetPose with a position in a 0
 * to 1 blend space, plus whether the blend runs on one axis or two. A PoseBlendAnimatableDriver is
 * created for it on both new and restored parts and reads these points to weight the poses. In
 * one-dimensional mode only the Y value of a point moves, X stays at 0.5, and only dimension 1 is
 * animated, although the part always reports two dimensions. Points whose pose no longer exists in
 * the project are dropped by Sanitize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CalveVan;
using Newtonsoft.Json;
using JalveVio.Bottango.Articulation;

public class PoseBlend : Part, IAnimatable, IDimensionalAnimatable
{
    public enum BlendDimensions
    {
        OneDimension,
        TwoDimension
    }

    /// <summary>
    /// One pose placed in blend space; its position is compared with the driver target to get that
    /// pose's weight.
    /// </summary>
    public class PoseBlendWeightPoint : ISelectable
    {
        public TargetPose targetPose;
        public Vector2 position; //x = 0-1, 1 = max amplitutde.  y = 0-1,0=mix

        public PoseBlendWeightPoint(TargetPose targetPose, Vector2 position)
        {
            this.targetPose = targetPose;
            this.position = position;
        }

        /// <summary>
        /// One-dimensional form: X is fixed at the centre, 0.5, and only Y is given.
        /// </summary>
        public PoseBlendWeightPoint(TargetPose targetPose, float position)
        {
            this.targetPose = targetPose;
            this.position = new Vector2(0.5f, position);
        }

        public PoseBlendWeightPoint()
        {
        }

        /// <summary>
        /// Returns true when the point should be removed, meaning it has no pose or the pose is not
        /// among the project parts.
        /// </summary>
        public bool Sanitize(List<Part> allProjectParts)
        {
            if (targetPose == null || !allProjectParts.Contains(targetPose))
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// List order matters: the driver reads points in this order, and RestoreTargetPoses inserts by
    /// index into it.
    /// </summary>
    public List<PoseBlendWeightPoint> weightPoints = null;

    [JsonIgnore]
    private PoseBlendAnimatableDriver animatableDriver = null;

    public BlendDimensions blendDimensions;

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<PoseBlendView>();

        if (Name == string.Empty)
        {
            Name = "Pose Blend";
        }

        base.AttachView(instantiatedView, arguments);
    }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        Color = new Color(0.9137255f, 0.8117647f, 0.1254902f);
        Size = Vector3.one;

        weightPoints = new List<PoseBlendWeightPoint>();

        blendDimensions = BlendDimensions.OneDimension;
        
        // The driver has no serialized state (the field is JsonIgnore), so it is rebuilt here and
        // in InitAsRestored.
        animatableDriver = new PoseBlendAnimatableDriver(this);
    }

    public override void InitAsRestored()
    {
        base.InitAsRestored();
        if (animatableDriver == null)
        {
            animatableDriver = new PoseBlendAnimatableDriver(this);
        }
    }

    public override bool CanBeParent()
    {
        return false;
    }

    public override Part CreateDuplicate()
    {
        return new PoseBlend();
    }

    /// <summary>
    /// The copy gets the blend mode but an empty point list, so no poses are carried over to it.
    /// </summary>
    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);
        (clone as PoseBlend).blendDimensions = blendDimensions;
        (clone as PoseBlend).weightPoints = new List<PoseBlendWeightPoint>();
    }

    public PoseBlendWeightPoint GetBlendWeightPointForPose(TargetPose pose)
    {
        foreach (var targetPose in weightPoints)
        {
            if (targetPose.targetPose == pose)
            {
                return targetPose;
            }
        }
        return null;
    }

    /// <summary>
    /// A pose already in the blend returns null and nothing is added.
    /// </summary>
    public PoseBlendWeightPoint AddTargetPose(TargetPose pose)
    {
        
        if (GetBlendWeightPointForPose(pose) != null)
        {
            return null;
        }

        // The first point goes to Y 0, the second to Y 1, and later ones to the midpoint of the
        // first two; with points at 0 and 1 a third lands at 0.5.
        Vector2 newPointPosition = new Vector2(0.5f, 0);
        if (weightPoints.Count == 1)
        {
            newPointPosition.y = 1f;
        } else if (weightPoints.Count > 1)
        {
            newPointPosition.y = (weightPoints[0].position.y +  weightPoints[1].position.y) / 2;
        }

        PoseBlendWeightPoint newPoint = new PoseBlendWeightPoint(pose, newPointPosition);
        weightPoints.Add(newPoint);
        return newPoint;
    }

    /// <summary>
    /// Each point not already present is inserted at its recorded index, in the dictionary's key
    /// order, so each index must lie within the list's size at the moment it is inserted.
    /// </summary>
    public void RestoreTargetPoses(Dictionary<PoseBlendWeightPoint, int> weightPointsToRestore)
    {
        foreach (var pointToRestore in weightPointsToRestore.Keys)
        {
            if (!weightPoints.Contains(pointToRestore))
            {
                weightPoints.Insert(weightPointsToRestore[pointToRestore], pointToRestore);
            }
        }
    }

    /// <summary>
    /// Does nothing for a pose that is not in the blend; in one-dimensional mode the X value is
    /// kept and only Y changes.
    /// </summary>
    public void ChangeWeightPointPosition(TargetPose pose, Vector2 newPosition)
    {
        var weightPoint = GetBlendWeightPointForPose(pose);
        if (weightPoint != null)
        {
            if (blendDimensions == BlendDimensions.TwoDimension)
            {
                weightPoint.position = newPosition;
            }
            else
            {
                //leave horz the same, we only move the y axis
                weightPoint.position = new Vector2(weightPoint.position.x, newPosition.y);
            }
        }
    }

    //IAnimatable
    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    /// <summary>
    /// Gathers every animatable named in any point's pose, in first-seen order and without
    /// duplicates.
    /// </summary>
    public List<IAnimatable> GetAllAnimatables()
    {
        var dependancies = new List<IAnimatable>();
        foreach (var weightPoint in weightPoints)
        {
            List<IAnimatable> depentantsOfTargetPose = new List<IAnimatable>(weightPoint.targetPose.GetCurrentPose(true).Keys);
            foreach (var animatable in depentantsOfTargetPose)
            {
                if (!dependancies.Contains(animatable))
                {
                    dependancies.Add(animatable);
                }
            }
        }
        return dependancies;
    }

    public BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        // The track has two dimensions, matching GetNumberOfTotalDimensions.
        return new DimensionalAnimationTrack(this, parentClip, 2, false);
    }
    
    /// <summary>
    /// A pose not in the blend gives a null lookup, and removing null leaves the list unchanged.
    /// </summary>
    public void DeletePoses(List<TargetPose> targetPoses)
    {
        foreach (var targetPose in targetPoses)
        {
            weightPoints.Remove(GetBlendWeightPointForPose(targetPose));
        }
    }

    /// <summary>
    /// Starts from the jog-to-home parameters for this part, appends the requested target, and
    /// sends one jog.
    /// </summary>
    public void InitializePose(DimensionalMovementDriverTarget driverTarget, bool curved, bool instant)
    {
        Jogger.JogParams jogParams = PartDepot.Instance.GetJogToHomeParams(new List<IAnimatable>{this});
        jogParams.targets.Add(driverTarget);
        jogParams.curved = curved;
        jogParams.instant = instant;
        Jogger.SendJog(jogParams);
    }


    public ILiveControlMap CreateNewControlMap()
    {
        ControlMap_DimensionalMovement map = new ControlMap_DimensionalMovement();
        ((ILiveControlMap)map).InitAsNew(this);
        return map;
    }

    /// <summary>
    /// Dimension 1 is Y, the axis points move on in one-dimensional mode; two-dimensional mode
    /// animates X as well.
    /// </summary>
    public List<int> GetAnimatableDimensionIndexes()
    {
        if (blendDimensions == BlendDimensions.OneDimension)
        {
            return new List<int> { 1 };
        }
        else
        {
            return new List<int> { 0, 1 };
        }
    }

    public int GetNumberOfTotalDimensions()
    {
        return 2;
    }

    public int GetNumberOfAnimatableDimensions()
    {
        if (blendDimensions == BlendDimensions.OneDimension)
        {
            return 1;
        }
        else
        {
            return 2;
        }
    }

    public string GetDimensionDescription(int dimension)
    {
        switch (dimension)
        {
        case 0:
            return "X";
        case 1:
            return "Y";
        default:
            return "err";
        }
    }

    
    /// <summary>
    /// Logs one warning per removed point and returns true if any point was removed.
    /// </summary>
    public override bool Sanitize(List<Part> allProjectParts, List<BotAnimationClip> projectAnimationClips)
    {
        List<PoseBlendWeightPoint> destoryList = new List<PoseBlendWeightPoint>();
        foreach (var weightPoint in weightPoints)
        {
            if (weightPoint.Sanitize(allProjectParts))
            {
                LogManager.Instance.LogWarning("Sanitize pose blend " + Name);
                destoryList.Add(weightPoint);
            }

        }

        foreach (var annihilate in destoryList)
        {
            weightPoints.Remove(annihilate);
        }

        return destoryList.Count > 0;
    }
}
