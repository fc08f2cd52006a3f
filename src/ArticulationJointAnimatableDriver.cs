/*
 * Drives an articulation joint as an animatable. It records the last target expressed on the joint
 * and refreshes the joint's view, and otherwise defers to the motor reached through
 * joint.motorLink when one is linked. Timing, hardware effectors, movement-curve copies and
 * sub-animatable targets come from walking from the joint to its motor and to the motor's other
 * joint links, the siblings. Targets are normalized movements in 0..1, which
 * GetOffsetForCurrentMovement maps onto the joint's offsetMin..offsetMax range. Hardware reports
 * from the motor's effectors are applied to this joint first and then passed on to the motor and
 * the siblings.
 */
using CalveVan;
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class ArticulationJointAnimatableDriver : IAnimatableDriver
{

    /// <summary>
    /// The joint this driver belongs to; its partView, motorLink, home movement and offset range
    /// are read throughout.
    /// </summary>
    private ArticulationJoint joint;
    /// <summary>
    /// Last target passed to ExpressTarget. The constructor seeds it with the home target, so
    /// GetCurrentTarget has something to clone before any target is expressed.
    /// </summary>
    private MovementDriverTarget lastExpressedTarget;

    public ArticulationJointAnimatableDriver(ArticulationJoint articulationJoint)
    {
        this.joint = articulationJoint;
        // GetHomeTarget reads joint.GetHomeMovement, so the joint must be assigned on the line
        // above first.
        this.lastExpressedTarget = GetHomeTarget() as MovementDriverTarget;
    }

    public void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        // Only a MovementDriverTarget is kept; the as cast stores null for any other target type.
        this.lastExpressedTarget = driverTarget as MovementDriverTarget;

        // The view is refreshed only when one is attached; a joint without a view just keeps the
        // stored target.
        if (this.joint.partView != null)
        {
            (this.joint.partView as ArticulationJointView).HandleJointExpressed();
        }
    }

    public long? GetMaximumSpeedOfMoveInMS(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        // With no motor link there is no motor to ask, so no maximum speed is reported and null is
        // returned.
        if (this.joint.motorLink == null)
        {
            return null;
        }

        // The time is the linked motor's limit for the same start and end targets.
        return this.joint.motorLink.motor.GetAnimatableDriver().GetMaximumSpeedOfMoveInMS(startTarget, endTarget);
    }
    public long? GetJogSpeedOfMoveInMS(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        if (this.joint.motorLink == null)
        {
            // Fallback rate of 360 / 90 = 4 normalized units per second, used only when no motor
            // is linked.
            float defaultMaxJogSpeed = 360 / 90f;

            // Example: moving from 0.25 to 0.75 takes 0.5 / 4 * 1000 = 125 ms. The absolute
            // difference makes direction irrelevant. Both targets are cast to MovementDriverTarget
            // here.
            return (long)System.Math.Round(
                Mathf.Abs((endTarget as MovementDriverTarget).targetMovement - (startTarget as MovementDriverTarget).targetMovement) / defaultMaxJogSpeed * 1000);
        }

        // With a motor linked, the jog time is the motor driver's maximum-speed result.
        return this.joint.motorLink.motor.GetAnimatableDriver().GetMaximumSpeedOfMoveInMS(startTarget, endTarget);
    }

    public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true)
    {
        //if it's a post processed curve we need to just use the original for the purposes of making insance copies
        if (movementCurve is PostProcessedMovementCurve)
        {
            movementCurve = (movementCurve as PostProcessedMovementCurve).originalCurve;
        }

        // Only curved driver curves can be copied onto a joint; any other curve kind gives an
        // empty list.
        if(!(movementCurve is CurvedDriverMovementCurve))
        {
            return new List<IMovementCurve>();
        }

        //make a new instance of the movement curve with this driver and empty hardware to return the list
        List<IMovementCurve> curvesList = new List<IMovementCurve>();
        curvesList.Add(new CurvedDriverMovementCurve(this, (movementCurve as CurvedDriverMovementCurve).bezierCurve, new List<IHardwareEffector>()));

        // Siblings and the motor are added only when requested and a motor is linked; otherwise
        // the list holds just this joint's copy.
        if (includeSiblingsAndSubanimatables && joint.motorLink != null)
        {
            //add instances for every sibling
            foreach (MotorJointLink siblingLink in joint.motorLink.motor.jointLinks)
            {
                // Skips this joint, whose copy was already added first.
                if (siblingLink.articulationJoint != joint)
                {
                    curvesList.Add(new CurvedDriverMovementCurve(siblingLink.articulationJoint.GetAnimatableDriver(), (movementCurve as CurvedDriverMovementCurve).bezierCurve, new List<IHardwareEffector> { }));
                }
            }

            //add instance for the motor and all it's subAnimatables
            curvesList.AddRange(joint.motorLink.motor.GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(movementCurve));
        }

        // Order of the list: this joint, then each sibling, then whatever the motor driver returns
        // for itself and its sub-animatables.
        return curvesList;
    }

    public IAnimatableDriverTarget GetJogDriverTargetForMovement(float movement)
    {
        // Jog targets are clamped into 0..1; for example 1.3 becomes 1 and -0.2 becomes 0.
        if (movement > 1)
        {
            movement = 1;
        }
        if (movement < 0)
        {
            movement = 0;
        }
        return new MovementDriverTarget(this, movement);
    }

    public IAnimatableDriverTarget GetHomeTarget()
    {
        // The home movement comes from the joint rather than being fixed here.
        return new MovementDriverTarget(this, this.joint.GetHomeMovement());
    }

    public IAnimatableDriverTarget GetMinimumTarget()
    {
        // The minimum and maximum are the ends of the normalized range, 0 and 1.
        // GetOffsetForCurrentMovement maps these ends to offsetMin and offsetMax.
        return new MovementDriverTarget(this, 0.0f);
    }

    public IAnimatableDriverTarget GetMaximumTarget()
    {
        return new MovementDriverTarget(this, 1.0f);
    }

    public IAnimatableDriverTarget GetCurrentTarget()
    {
        // Hands back a Clone of the stored target rather than the stored reference.
        return lastExpressedTarget.Clone();
    }

    public List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors)
    {
        // A joint owns no effectors itself. With the flag set and a motor linked, it reports the
        // motor's effectors, and passing true also asks for the motor's sub-animatables'
        // effectors.
        List<IHardwareEffector> effectorList = new List<IHardwareEffector>();

        if (includeSubAnimatableHardwareEffectors && joint.motorLink != null)
        {
            effectorList.AddRange(joint.motorLink.motor.GetAnimatableDriver().GetHardwareEffectors(true));
        }
        return effectorList;
    }

    public IAnimatable GetAnimatable()
    {
        return this.joint;
    }

    public float GetOffsetForCurrentMovement()
    {
        // Linear interpolation over the current movement. For example, offsetMin -45, offsetMax 45
        // and movement 0.25 give -22.5.
        return Mathf.Lerp(joint.offsetMin, joint.offsetMax, (GetCurrentTarget() as MovementDriverTarget).targetMovement);
    }

    public List<IAnimatable> GetAllSubAnimatables(bool includeSiblings, bool recursive)
    {
        List<IAnimatable> subAnimatables = new List<IAnimatable>();

        // Sub-animatables exist only through a motor link: the motor comes first, then the
        // siblings if they are requested.
        if (joint.motorLink != null)
        {
            subAnimatables.Add(joint.motorLink.motor);

            if (includeSiblings)
            {
                subAnimatables.AddRange(joint.GetSiblings());
            }
        }

        return subAnimatables;
    }

    
    public List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings)
    {
        List<IAnimatableDriverTarget> subAnimTargets = new List<IAnimatableDriverTarget>();

        if (joint.motorLink != null)
        {
            // The motor gets a target with the same normalized movement as this joint. This
            // assumes the incoming target is a MovementDriverTarget.
            subAnimTargets.Add(new MovementDriverTarget(joint.motorLink.motor.GetAnimatableDriver(), (thisAnimatableDriverTarget as MovementDriverTarget).targetMovement));

            if (includeSiblings)
            {
                foreach (MotorJointLink siblingLink in joint.motorLink.motor.jointLinks)
                {
                    // Each other joint on the same motor gets that same movement value.
                    if (siblingLink.articulationJoint != joint)
                    {
                        subAnimTargets.Add(new MovementDriverTarget(siblingLink.articulationJoint.GetAnimatableDriver(), (thisAnimatableDriverTarget as MovementDriverTarget).targetMovement));
                    }
                }
            }
        }

        return subAnimTargets;
    }

    public List<IAnimatable> GetAllSiblingAnimatables()
    {
        List<IAnimatable> siblings = new List<IAnimatable>();

        // Siblings come from joint.GetSiblings, whether or not a motor is linked.
        foreach (ArticulationJoint siblingJoint in this.joint.GetSiblings())
        {
            siblings.Add(siblingJoint);
        }

        return siblings;
    }

    public ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve)
    {
        // Joints have no serial curve form of their own, so this logs an error and returns null.
        Debug.LogError("Joints cannot convert movement curves to serial curves");
        return null;
    }

    public void HandleHarwareTargetReported(IHardwareEffector effector, IAnimatableDriverTarget hardwareTarget)
    {
        // A report is accepted only when a motor is linked and the effector is among the motor's
        // effectors; otherwise it is logged and ignored.
        if (joint.motorLink == null || !GetHardwareEffectors(true).Contains(effector))
        {
            Debug.LogWarning("Received non relevant effector hardware target report");
            return;
        }

        // Reports that are not movement targets are rejected before the cast below.
        if(!(hardwareTarget is MovementDriverTarget))
        {
            Debug.LogWarning("Received incompatible hardware driver target / effector");
            return;
        }
        MovementDriverTarget movementTarget = hardwareTarget as MovementDriverTarget;

        //pass the movement target to ourselves
        ExpressTarget(hardwareTarget as MovementDriverTarget);

        //pass the same movement target to our sub animatables and joint siblings
        foreach (IAnimatable subJoint in GetAllSubAnimatables(true, true))
        {
            //this is going to call express target on all references to all subjoints, including our own. 
            //It's overkill, but no harm done. We're doing it ourselves first because we have a fancy subclasses that might involve sibling changes
            subJoint.GetAnimatableDriver().ExpressTarget(movementTarget);
        }

    }

}
