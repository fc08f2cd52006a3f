using UnityEngine;

/// <summary>
/// One node of a HybridInverseKinematicsNode chain: its transform, the pose it started from,
/// and whether it slides (within stretchLimits) instead of turning.
/// </summary>
public class HybridIKJoint
{
    public Transform jointTransform;
    public bool enableStretch = false;
    public HybridIKNodeStretchLimits stretchLimits = new HybridIKNodeStretchLimits();

    public Vector3 initialLocalPosition { get; private set; }
    public Quaternion initialLocalRotation { get; private set; }

    public HybridIKJoint(Transform jointTransform)
    {
        this.jointTransform = jointTransform;
        initialLocalPosition = jointTransform.localPosition;
        initialLocalRotation = jointTransform.localRotation;
    }

    public DynamicJointLimitHinge HingeLimit
    {
        get { return jointTransform.GetComponent<DynamicJointLimitHinge>(); }
    }

    public void ResetPose()
    {
        jointTransform.localPosition = initialLocalPosition;
        jointTransform.localRotation = initialLocalRotation;
    }
}
