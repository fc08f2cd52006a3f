using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The simulated copy of one joint of a physics chain: its body is driven toward the animated
/// joint's offset, each simulation step is recorded, and its renderers are tinted by how far the
/// simulation strays from the animation.
/// </summary>
public class PhysicsChainNodeView
{
    /// <summary>
    /// One recorded simulation step: the simulated offset, and its distance from the animated one.
    /// </summary>
    public struct FrameCapture
    {
        public long timeInMs;
        public float simulatedOffset;
        public float localOffset;
    }

    public PhysicsChainNode node;
    public ArticulationBody body;
    public List<FrameCapture> frameCaptures = new List<FrameCapture>();

    private Gradient simGradient;
    private List<MeshRenderer> renderers;
    private bool showDivergence = true;

    /// <summary>
    /// The joint's offset when the body was built; the body's joint position counts from there.
    /// </summary>
    private float spawnOffset;

    public PhysicsChainNodeView(PhysicsChainNode node, ArticulationBody body, Gradient simGradient, List<MeshRenderer> renderers, PhysicsChainConfiguration configuration)
    {
        this.node = node;
        this.body = body;
        this.simGradient = simGradient;
        this.renderers = renderers ?? new List<MeshRenderer>();

        ArticulationJoint joint = node.nodeJoint;
        spawnOffset = GetAnimatedOffset();

        body.jointType = joint.IsRotation ? ArticulationJointType.RevoluteJoint : ArticulationJointType.PrismaticJoint;
        body.anchorRotation = Quaternion.FromToRotation(Vector3.right, joint.GetAxisVector());
        body.twistLock = ArticulationDofLock.LimitedMotion;
        body.linearLockX = ArticulationDofLock.LimitedMotion;

        ArticulationDrive drive = body.xDrive;
        drive.lowerLimit = joint.offsetMin - spawnOffset;
        drive.upperLimit = joint.offsetMax - spawnOffset;
        drive.target = 0f;
        if (configuration != null)
        {
            drive.stiffness = configuration.Stiffness;
            drive.damping = configuration.Damping;
            drive.forceLimit = configuration.Torque;
            body.mass = configuration.Mass;
            body.jointFriction = configuration.Friction;
        }
        body.xDrive = drive;
    }

    private float GetAnimatedOffset()
    {
        ArticulationJointAnimatableDriver driver = node.nodeJoint.GetAnimatableDriver() as ArticulationJointAnimatableDriver;
        return driver == null ? 0f : driver.GetOffsetForCurrentMovement();
    }

    private float GetSimulatedOffset()
    {
        float position = body.jointPosition[0];
        return spawnOffset + (node.nodeJoint.IsRotation ? position * Mathf.Rad2Deg : position);
    }

    /// <summary>
    /// Sets the drive toward the animated joint's offset, before the physics step.
    /// </summary>
    public void Update()
    {
        ArticulationDrive drive = body.xDrive;
        drive.target = GetAnimatedOffset() - spawnOffset;
        body.xDrive = drive;
        UpdateColor(Mathf.Abs(GetSimulatedOffset() - GetAnimatedOffset()));
    }

    public void Capture(long playtimeInMs)
    {
        float simulated = GetSimulatedOffset();
        frameCaptures.Add(new FrameCapture()
        {
            timeInMs = playtimeInMs,
            simulatedOffset = simulated,
            localOffset = Mathf.Abs(simulated - GetAnimatedOffset())
        });
    }

    /// <summary>
    /// Shows the recorded step nearest the playtime (in seconds).
    /// </summary>
    public void ExpressPlaytime(float playtime)
    {
        if (frameCaptures.Count == 0)
        {
            return;
        }
        long timeInMs = (long)Mathf.Round(playtime * 1000f);
        FrameCapture nearest = frameCaptures[0];
        foreach (FrameCapture capture in frameCaptures)
        {
            if (System.Math.Abs(capture.timeInMs - timeInMs) < System.Math.Abs(nearest.timeInMs - timeInMs))
            {
                nearest = capture;
            }
        }

        float position = nearest.simulatedOffset - spawnOffset;
        body.jointPosition = new ArticulationReducedSpace(node.nodeJoint.IsRotation ? position * Mathf.Deg2Rad : position);
        UpdateColor(nearest.localOffset);
    }

    public void SetViewSimOnly()
    {
        showDivergence = false;
        UpdateColor(0f);
    }

    public void SetShowDivergence()
    {
        showDivergence = true;
    }

    /// <summary>
    /// Divergence is shown against a quarter of the joint's travel; beyond that it reads as the
    /// gradient's end.
    /// </summary>
    private void UpdateColor(float divergence)
    {
        if (simGradient == null)
        {
            return;
        }
        float max = node.nodeJoint.IsRotation ? GetMaxRotOffset() : GetMaxPosOffset();
        Color color = simGradient.Evaluate(showDivergence && max > 0f ? Mathf.Clamp01(divergence / max) : 0f);
        foreach (MeshRenderer renderer in renderers)
        {
            if (renderer != null)
            {
                renderer.material.color = color;
            }
        }
    }

    private float GetDivergenceRange()
    {
        return Mathf.Abs(node.nodeJoint.offsetMax - node.nodeJoint.offsetMin) * 0.25f;
    }

    public float GetMinPosOffset()
    {
        return 0f;
    }

    public float GetMaxPosOffset()
    {
        return GetDivergenceRange();
    }

    public float GetMinRotOffset()
    {
        return 0f;
    }

    public float GetMaxRotOffset()
    {
        return GetDivergenceRange();
    }
}
