/*
 * Driver contract linking an animatable to its targets. It reads and expresses the current target
 * and gives home, minimum and maximum targets. It estimates move durations and walks sibling and
 * sub-animatables. It also collects hardware effectors, handles their reported targets, and
 * converts movement curves into serial curves.
 */
using CalveVan;
using System.Collections.Generic;
using UnityEngine;

public interface IAnimatableDriver
{
    IAnimatable GetAnimatable();

    IAnimatableDriverTarget GetCurrentTarget();
    void ExpressTarget(IAnimatableDriverTarget driverTarget);

    IAnimatableDriverTarget GetHomeTarget();

    IAnimatableDriverTarget GetMinimumTarget();
    IAnimatableDriverTarget GetMaximumTarget();

    /// <summary>
    /// Both duration estimates return a nullable long, so callers must handle a missing value.
    /// </summary>
    long? GetMaximumSpeedOfMoveInMS(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget);
    long? GetJogSpeedOfMoveInMS(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget);

    List<IAnimatable> GetAllSiblingAnimatables();
    List<IAnimatable> GetAllSubAnimatables(bool includeSiblings, bool recursive);

    List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors);
    void HandleHarwareTargetReported(IHardwareEffector effector, IAnimatableDriverTarget hardwareTarget);

    /// <summary>
    /// The optional flag defaults to true, so sibling and sub-animatable curves are included unless
    /// a caller passes false.
    /// </summary>
    List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true);

    List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings);
    ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve);
}
