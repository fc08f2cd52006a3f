/*
 * Post-processor linking a follower animatable to a leader. It reports whether it can run and
 * turns follower and leader curves into new curves, with an optional lookup for missing targets.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IMovementPostProcessor
{

    IAnimatable Follower { get; }
    IAnimatable Leader { get; }

    bool Executable { get; }

    List<IMovementCurve> ExcecutePostProcess(List<IMovementCurve> followerCurves, List<IMovementCurve> leaderCurves, System.Func<IAnimatableDriver, long, IAnimatableDriverTarget> getMissingCurveTarget = null);
}
