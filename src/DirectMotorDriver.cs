/*
 * Drives one Motor with a single normalized movement value, where the minimum target is 0 and the
 * maximum target is 1. ExpressTarget records the latest target and, when the motor has a view,
 * passes the current target to that view. Until a target is expressed, GetCurrentTarget falls back
 * to the starting movement given at construction. Jog timing turns the distance between two
 * movements into milliseconds using the motor's normalized speed. Curve handling accepts only
 * curved driver curves, which may be wrapped in a post-processed curve, and hardware reports from
 * this motor go back through ExpressTarget so the view follows the hardware.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Bottango;
using CalveVan;
using JalveVio.Bottango.Articulation;


public class DirectMotorDriver : IAnimatableDriver
{
    protected Motor motor;
    /// <summary>
    /// Stays null until ExpressTarget receives a MovementDriverTarget; a target of any other type
    /// also stores null through the as cast.
    /// </summary>
    protected MovementDriverTarget lastExpressedTarget;
    /// <summary>
    /// Returned, as a clone, by GetCurrentTarget for as long as lastExpressedTarget is null.
    /// </summary>
    protected MovementDriverTarget startingTarget;

    public DirectMotorDriver(Motor motor, float startingMovement)
    {
        this.motor = motor;
        this.startingTarget = new MovementDriverTarget(this, startingMovement);
    }

    public virtual void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        // Because of the as cast, a non-movement target clears the stored target, and
        // GetCurrentTarget then reverts to the starting target.
        lastExpressedTarget = driverTarget as MovementDriverTarget;

        // The view is given the result of GetCurrentTarget, a clone, rather than the stored
        // instance.
        if (motor.partView != null)
        {
            (motor.partView as MotorView).UpdateModelMovement(GetCurrentTarget());
        }
    }

    public IAnimatableDriverTarget GetHomeTarget()
    {
        return new MovementDriverTarget(this, motor.GetHomeMovement());
    }

    public IAnimatableDriverTarget GetHomeTargetIgnoringParentAnimatableDrivers()
    {
        // Computed from the motor's signal settings alone, mapping the home signal into the min to
        // max span: min 1000, max 2000 and home 1500 give 0.5. Mathf.InverseLerp clamps, so a home
        // signal outside the span gives 0 or 1.
        return new MovementDriverTarget(this, Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal()));
    }

    public IAnimatableDriverTarget GetMinimumTarget()
    {
        return new MovementDriverTarget(this, 0);
    }

    public IAnimatableDriverTarget GetMaximumTarget()
    {
        return new MovementDriverTarget(this, 1);
    }
   
    public IAnimatableDriverTarget GetCurrentTarget()
    {
        if(lastExpressedTarget == null)
        {
            return startingTarget.Clone();
        }
        else
        {
            return lastExpressedTarget.Clone();
        }
    }

    public List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors)
    {
        // Always the motor alone, whatever includeSubAnimatableHardwareEffectors says.
        return new List<IHardwareEffector>() { motor };
    }

    public IAnimatable GetAnimatable()
    {
        return motor;
    }

    #region JOGGER_SUPPORT
    /// <summary>
    /// Move time at the motor's top normalized speed: from 0.2 to 0.7 at 2.0 per second is 0.5 /
    /// 2.0 = 0.25 s, which is 250 ms. The method returns null when either target is not a
    /// MovementDriverTarget or when the motor reports no speed.
    /// </summary>
    public long? GetMaximumSpeedOfMoveInMS(IAnimatableDriverTarget startingTarget, IAnimatableDriverTarget endingTarget)
    {
        if(startingTarget is MovementDriverTarget && endingTarget is MovementDriverTarget) 
        {
            float? speedOfMove = motor.GetMaxNormalizedMovementPerSecond();

            if(speedOfMove != null)
            {
                float start = (startingTarget as MovementDriverTarget).targetMovement;
                float end = (endingTarget as MovementDriverTarget).targetMovement;
                float fullDistance = Mathf.Abs(end - start);

                float normalizedTotalMoveTime = fullDistance / speedOfMove.Value;
                // System.Math.Round defaults to round-half-to-even, so an exact half millisecond
                // goes to the even neighbour.
                long totalMilliseconds = (long)System.Math.Round((double)normalizedTotalMoveTime * 1000);

                return totalMilliseconds;
            }
        }

        return null;
    }
    public long? GetJogSpeedOfMoveInMS(IAnimatableDriverTarget startingTarget, IAnimatableDriverTarget endingTarget)
    {
        long? maximumMoveMS = GetMaximumSpeedOfMoveInMS(startingTarget, endingTarget);
        if(maximumMoveMS != null)
        {
            // Dividing by the motor's jog multiplier means a multiplier above 1 shortens the move:
            // 250 ms with a multiplier of 2 becomes 125 ms.
            maximumMoveMS = (long)System.Math.Round((double)(maximumMoveMS.GetValueOrDefault() / motor.JogSpeedMultiplier));
        }
        return maximumMoveMS;
    }

    #endregion

    #region POST_PROCESSING_SUPPORT

    /// <summary>
    /// Unwraps a post-processed curve to its original curve, then returns one new curved curve
    /// bound to this driver and motor that reuses the same bezier curve. Any other curve type gives
    /// an empty list.
    /// </summary>
    public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true)
    {
        if (movementCurve is PostProcessedMovementCurve)
        {
            movementCurve = (movementCurve as PostProcessedMovementCurve).originalCurve;
        }

        List<IMovementCurve> returnCurve = new List<IMovementCurve>();

        if (movementCurve is CurvedDriverMovementCurve)
        {
            returnCurve.Add(new CurvedDriverMovementCurve(this, (movementCurve as CurvedDriverMovementCurve).bezierCurve, new List<IHardwareEffector> { motor }));
        }

        return returnCurve;
    }

    #endregion

    #region HARDWARE_COMMUNICATION_HELPERS

    /// <summary>
    /// A direct motor has no sub or sibling animatables, so these methods return new empty lists.
    /// </summary>
    public List<IAnimatable> GetAllSubAnimatables(bool includeSiblings, bool recursive)
    {
        return new List<IAnimatable>();
    }

    public List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings)
    {
        return new List<IAnimatableDriverTarget>();
    }

    public List<IAnimatable> GetAllSiblingAnimatables()
    {
        return new List<IAnimatable>();
    }
   
    /// <summary>
    /// Unlike GetAllMovementCurvesForReferenceMovementCurve, this unwraps to the post-processed
    /// curve, so the serial curve carries the processed motion. Any other curve type is logged as
    /// an error and gives null.
    /// </summary>
    public CalveVan.ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve)
    {
        if (movementCurve is PostProcessedMovementCurve)
        {
            movementCurve = (movementCurve as PostProcessedMovementCurve).postProcessedCurve;
        }

        if (movementCurve is CurvedDriverMovementCurve )
        {
            return (movementCurve as CurvedDriverMovementCurve).bezierCurve;
        }

        Debug.LogError("Motor recieved incompatible movement curve for conversion to serial curve");
        return null;
    }

    /// <summary>
    /// Reports are applied only when they come from this driver's own motor and carry a
    /// MovementDriverTarget. Anything else is logged as a warning and dropped.
    /// </summary>
    public void HandleHarwareTargetReported(IHardwareEffector effector, IAnimatableDriverTarget hardwareTarget)
    {
        //ensure that it's a relevant effector
        if (effector != motor)
        {
            Debug.LogWarning("Received non relevant effector hardware target report");
            return;
        }

        //confirm the type is appropriate for motors
        if (!(hardwareTarget is MovementDriverTarget))
        {
            Debug.LogWarning("Received incompatible hardware driver target / effector");
            return;
        }

        ExpressTarget(hardwareTarget as MovementDriverTarget);
    }

    #endregion

}
