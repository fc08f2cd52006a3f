/*
 * Defines an IK chain part that names a root articulation joint and a tip structure under it, and
 * checks whether that pairing is usable. The joints between them are found by climbing parent
 * links from the tip and then reversing, so lists run from root to tip. ValidateChain checks
 * references, hierarchy, overlap with other chains, joint ranges and shared motors, and caches the
 * outcome in cachedErrorState. Setting TipPoint moves the chain's home position to the tip's world
 * position. The chain can't be a parent, and duplicates copy the root, tip and rotation flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class IKChain : Part
{
	/// <summary>
	/// Outcomes of ValidateChain; None means the chain passed every check.
	/// </summary>
	public enum ErrorState
	{
		None,
		TipPointNotChidOfRoot,
		missingRefs,
		targetChildOfChain,
		jointsShareMotor,
		overlapsWithAnotherChain,
		rangeTooWide
	}

    public ArticulationJoint rootJoint;

    /// <summary>
    /// Backing field. DeepCopyFieldsOntoPart writes it directly, so the clone does not run the
    /// setter's home reset.
    /// </summary>
    private Structure tipPoint;
    public Structure TipPoint
	{
		get => tipPoint; 
		set
		{
			tipPoint = value;

			if (tipPoint != null && tipPoint.partView != null)
			{
				// Home is taken from the tip view's world position (transform.position), and the
				// chain's view is then reset to that home.
				HomeLocalPosition = tipPoint.partView.transform.position;
				if(partView != null)
				{
					partView.ResetViewTransformToHomeTransform();
                }
            }
		}
	}

    public bool matchTargetRotation;

    /// <summary>
    /// Marked JsonIgnore, so it is kept only at runtime and not serialized.
    /// </summary>
    [JsonIgnore]
    public ErrorState cachedErrorState;

    [JsonIgnore]
    public bool animLocked;

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<IKChainView>();

        // A default name is given only when none is set.
        if (Name == string.Empty)
        {
            Name = "IK Chain";
        }

        base.AttachView(instantiatedView, arguments);
    }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        // The 0..255 channel values are divided by 255 to fit Unity's 0..1 color range.
        Color = new Color(255f / 255f, 242f / 255f, 61f / 255f);
        Size = Vector3.one;
    }

	public override bool CanBeParent()
	{
		return false;
	}

    public List<ArticulationJoint> GetAllJointsFromRootToTip()
    {
        List<ArticulationJoint> jointList = new List<ArticulationJoint>();

        // Missing root or tip gives an empty list.
        if (rootJoint == null || TipPoint == null)
        {
            return jointList;
        }

        Part currentParent = TipPoint;

        // Climbs from the tip, collecting joints, until the current part's parent is the root or
        // the climb runs past the top. The root is then appended and the list reversed. Example:
        // root R > joint A > structure S > joint B > tip T gives [R, A, B]. The tip itself is
        // never added.
        while (currentParent != null && currentParent.GetParent() != rootJoint)
        {
            currentParent = currentParent.GetParent();

            if (currentParent is ArticulationJoint)
            {
                jointList.Add(currentParent as ArticulationJoint);
            }

        }
        jointList.Add(rootJoint);

        jointList.Reverse();
        return jointList;
    }

    public List<Structure> GetAllInternalStructuresFromRootToTip()
    {
        List<Structure> jointList = new List<Structure>();

        if (rootJoint == null || TipPoint == null)
        {
            return jointList;
        }

        Part currentParent = TipPoint;

        // Same climb, but it collects structures and does not append the root.
        while (currentParent.GetParent() != null && currentParent.GetParent() != rootJoint)
        {
            currentParent = currentParent.GetParent();

            if (currentParent is Structure)
            {
                jointList.Add(currentParent as Structure);
            }

        }
        jointList.Reverse();
        return jointList;
    }



    public ErrorState ValidateChain()
	{
		if (tipPoint == null || rootJoint == null)
		{
			cachedErrorState = ErrorState.missingRefs;
			return ErrorState.missingRefs;
		}

        // Every part under the root; this list serves the next two checks.
        List<Part> childParts = PartDepot.Instance.GetAllChildPartsRecursive(rootJoint);

		//check that the tip point is in the hierarchy of the root joint
		if (!childParts.Contains(TipPoint))
		{
			cachedErrorState = ErrorState.TipPointNotChidOfRoot;
			return ErrorState.TipPointNotChidOfRoot;
		}

		//check that none of the child joints are our IKChain target control
		if (childParts.Contains(this))
		{
			cachedErrorState = ErrorState.targetChildOfChain;
			return ErrorState.targetChildOfChain;
		}

        List<ArticulationJoint> thisChainJoints = GetAllJointsFromRootToTip();

        //check if there's another IK chain that has a shared joint
        List<IKChain> otherIKChains = PartDepot.Instance.GetParts<IKChain>();
        // If any joint appears in another chain's root-to-tip list, this chain fails with
        // overlapsWithAnotherChain.
        foreach (IKChain otherIKChain in otherIKChains)
        {
            if(otherIKChain != this)
            {
                List<ArticulationJoint> otherJoints = otherIKChain.GetAllJointsFromRootToTip();
                foreach(ArticulationJoint joint in otherJoints)
                {
                    if(thisChainJoints.Contains(joint))
                    {
                        cachedErrorState = ErrorState.overlapsWithAnotherChain;
                        return ErrorState.overlapsWithAnotherChain;
                    }
                }
            }
        }


        //confirm no joints share a motor
        bool noSharedMotors = true;
        // Compares every pair of joints in the chain. A shared motor is only noted here and
        // reported after the loop, so a range failure on any joint takes precedence over it.
        for (int i = 0; i < thisChainJoints.Count; i++)
        {
            var jointI = thisChainJoints[i];
            for (int j = 0; j < thisChainJoints.Count; j++)
            {
                if (j != i && thisChainJoints[j].motorLink != null && jointI.motorLink != null && thisChainJoints[j].motorLink.motor == jointI.motorLink.motor)
                {
                    noSharedMotors = false;
                }
            }

            // Example: offsetMin -200 and offsetMax 200 give a span of 400, which is over 360 and
            // fails with rangeTooWide.
            if(Mathf.Abs(thisChainJoints[i].offsetMax - thisChainJoints[i].offsetMin) > 360)
            {
                cachedErrorState = ErrorState.rangeTooWide;
                return ErrorState.rangeTooWide;
            }
        }

        if (!noSharedMotors)
        {
            cachedErrorState = ErrorState.jointsShareMotor;
            return ErrorState.jointsShareMotor;
        }

        cachedErrorState = ErrorState.None;
        return ErrorState.None;
    }

    public override Part CreateDuplicate()
    {
        // Returns a blank instance; DeepCopyFieldsOntoPart fills in its fields.
        return new IKChain();
    }

    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        // The clone refers to the same root joint and tip objects; they are not duplicated.
        base.DeepCopyFieldsOntoPart(clone, rename);
        (clone as IKChain).rootJoint = rootJoint;
        (clone as IKChain).tipPoint = tipPoint;
        (clone as IKChain).matchTargetRotation = matchTargetRotation;
    }




}
