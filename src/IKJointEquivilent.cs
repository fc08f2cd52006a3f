/*
 * Links an ArticulationJoint to a HybridIKJoint node so the IK solver can respect the joint's
 * range and report poses back as movement values. Configure must run first, because it stores the
 * joint and node, adds the hinge limit and decides between rotation and stretch mode from the
 * joint axis. SetLimitsToOffsetRange maps the joint's offset range onto the hinge limit or the
 * stretch limits. RestrictLimitsToMovement pins the joint to a single movement value.
 * GetTargetMovementForJoint turns the solved local transform back into a movement value.
 */
using JalveVio.Bottango.ArticulationView;
using UnityEngine;
using UnityEngine.InputSystem;

public class IKJointEquivilent : MonoBehaviour
{
    private ArticulationJoint joint;
    public bool sync;
    private DynamicJointLimitHinge hingeLimit;
    private HybridIKJoint jointNode;
    /// <summary>
    /// True for any axis other than RotX, RotY and RotZ. Every other method branches on it, even
    /// though the hinge component is added in both cases.
    /// </summary>
    private bool isPositionJoint;

    public void Configure(ArticulationJoint joint, HybridIKJoint jointNode)
    {
        this.joint = joint;
        this.jointNode = jointNode;
        sync = true;

        hingeLimit = gameObject.AddComponent<DynamicJointLimitHinge>();

        switch (joint.axis)
        {
            case ArticulationJoint.AxisType.RotX:
                hingeLimit.mainAxis = new Vector3(1f, 0f, 0f);
                break;
            case ArticulationJoint.AxisType.RotY:
                hingeLimit.mainAxis = new Vector3(0f, 1f, 0f);
                break;
            case ArticulationJoint.AxisType.RotZ:
                hingeLimit.mainAxis = new Vector3(0f, 0f, 1f);
                break;
            default:
                isPositionJoint = true;
                jointNode.enableStretch = true;
                break;
        }

        // The limit is zeroed first, then replaced by the range computed from the joint offsets.
        hingeLimit.limitAngle = 0f;
        SetLimitsToOffsetRange();
    }

    /// <summary>
    /// In rotation mode, the hinge gets half of the full offset span as its limit, plus an offset
    /// angle. For example, offsetMin -30 and offsetMax 90 give a span of 120. Their sum is 60, not
    /// zero, and max is greater than min, so the offset is -30 + 60 = 30. The hinge limit becomes
    /// 60 and the hinge offset 30. A symmetric range such as -45..45 has a sum of zero, so the
    /// offset stays 0 and the limit is 45.
    /// </summary>
    public void SetLimitsToOffsetRange()
    {
        if (!isPositionJoint)
        {
            float limitAngle = Mathf.Abs(joint.offsetMax - joint.offsetMin);
            float offsetAngle = 0f;
            if (!Mathf.Approximately(joint.offsetMax + joint.offsetMin, 0f))
            {
                if (joint.offsetMax > joint.offsetMin)
                {
                    offsetAngle = joint.offsetMin + (limitAngle / 2f);
                }
                else
                {
                    offsetAngle = -(joint.offsetMax - (limitAngle / 2f));
                }
            }
            // A span of exactly 180 shifts the offset by half a turn. For example, -90..90 gives
            // an offset of 0 + 180 = 180.
            if (Mathf.Approximately(limitAngle, 180f))
            {
                offsetAngle += 180f;
            }

            // Negative offsets are wrapped into 0–360, so -30 becomes 330.
            if (offsetAngle < 0)
            {
                offsetAngle = 360 + offsetAngle;
            }

            // A span of a full turn or more is capped at 359.9, which gives a half limit of
            // 179.95.
            if (limitAngle >= 360f)
            {
                limitAngle = 359.9f;
            }

            hingeLimit.limitAngle = limitAngle / 2f;
            hingeLimit.hingeAngleOffset = offsetAngle;
        }
        else
        {
            // In stretch mode, min and max are sorted first, so the limits hold min ≤ max
            // whichever way the offsets run. Only the component on the joint's axis is nonzero.
            HybridIKNodeStretchLimits stretchLimits = new HybridIKNodeStretchLimits();
            float max = joint.offsetMax > joint.offsetMin ? joint.offsetMax : joint.offsetMin;
            float min = joint.offsetMax > joint.offsetMin ? joint.offsetMin : joint.offsetMax;
            switch (joint.axis)
            {
                case ArticulationJoint.AxisType.PosX:
                    stretchLimits.minStretchLimits = new Vector3(min, 0f, 0f);
                    stretchLimits.maxStretchLimits = new Vector3(max, 0f, 0f);
                    break;
                case ArticulationJoint.AxisType.PosY:
                    stretchLimits.minStretchLimits = new Vector3(0f, min, 0f);
                    stretchLimits.maxStretchLimits = new Vector3(0f, max, 0f);
                    break;
                case ArticulationJoint.AxisType.PosZ:
                    stretchLimits.minStretchLimits = new Vector3(0f, 0f, min);
                    stretchLimits.maxStretchLimits = new Vector3(0f, 0f, max);
                    break;
            }
            jointNode.stretchLimits = stretchLimits;
        }

    }

    // Update is called once per frame
    public void Update()
    {
    }

    /// <summary>
    /// Both branches overwrite the driver's targetMovement. The rotation branch measures the angle
    /// from the low-offset end to the current pose, divides it by the full span and flips the
    /// result for reversed offsets. The position branch measures distance from home along the axis.
    /// </summary>
    public float GetTargetMovementForJoint()
    {
        PartView view = joint.partView;
        MovementDriverTarget target = joint.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget;
        float targetMovement = target.targetMovement;

        if (!isPositionJoint)
        {


            // The rotations at movement 0 and 1 are swapped when offsetMin > offsetMax, so
            // localRotationMin is always the pose at the smaller offset.
            Quaternion localRotationMin = ((ArticulationJointView)view).GetExpectedLocalRotationForMovement(joint.offsetMin < joint.offsetMax ? 0f : 1f);
            Quaternion localRotationMax = ((ArticulationJointView)view).GetExpectedLocalRotationForMovement(joint.offsetMin < joint.offsetMax ? 1f : 0f);
            Quaternion currentRotation = transform.localRotation;

            Vector3 axis = Vector3.zero;
            switch (joint.axis)
            {
                case ArticulationJoint.AxisType.RotX:
                    axis = new Vector3(1, 0, 0);
                    break;
                case ArticulationJoint.AxisType.RotY:
                    axis = new Vector3(0, 1, 0);
                    break;
                case ArticulationJoint.AxisType.RotZ:
                    axis = new Vector3(1, 0, 1);
                    break;
            }
            // The full span as an unsigned angle is the divisor for the ratio below.
            float relativeMin = Mathf.Abs(GetSignedAngle(localRotationMax, localRotationMin, axis));

            float ikAngle = GetSignedAngle(currentRotation, localRotationMin, axis);

            if (ikAngle > 180)
            {
                ikAngle = (360 - ikAngle) * -1f;
            }
            else if (ikAngle < -180)
            {
                ikAngle = (ikAngle + 360f) * -1f;
            }
            else if (Mathf.Approximately(relativeMin, 180f))
            {
                ikAngle = 360 - ikAngle;
            }


            if (ikAngle <= 0)
            {
                ikAngle *= -1f;
            }

            targetMovement = ikAngle / relativeMin;

            if (joint.offsetMin > joint.offsetMax)
            {
                targetMovement = 1f - targetMovement;
            }
        }
        else
        {
            float origin = 0f;
            float position = 0f;
            switch (joint.axis)
            {
                case ArticulationJoint.AxisType.PosX:
                    origin = joint.HomeLocalPosition.x;
                    position = transform.localPosition.x;
                    break;
                case ArticulationJoint.AxisType.PosY:
                    origin = joint.HomeLocalPosition.y;
                    position = transform.localPosition.y;
                    break;
                case ArticulationJoint.AxisType.PosZ:
                    origin = joint.HomeLocalPosition.z;
                    position = transform.localPosition.z;
                    break;
            }
            float relativePosition = position - origin;
            // InverseLerp clamps to 0..1. For example, offsetMin -1 and offsetMax 3 with the part
            // 1 unit from home give 0.5.
            targetMovement = Mathf.InverseLerp(joint.offsetMin, joint.offsetMax, relativePosition);

        }
        return targetMovement;
    }

    /// <summary>
    /// ToAngleAxis gives the angle of the rotation from A to B as a value from 0 to 360. The angle
    /// is negated when that rotation's axis points more than 90 degrees away from the given axis.
    /// </summary>
    private float GetSignedAngle(Quaternion A, Quaternion B, Vector3 axis)
    {
        float angle = 0f;
        Vector3 axisOut = Vector3.zero;
        (B * Quaternion.Inverse(A)).ToAngleAxis(out angle, out axisOut);
        if (Vector3.Angle(axis, axisOut) > 90f)
        {
            angle = -angle;
        }
        return angle;
    }

    /// <summary>
    /// Lerp clamps movement to 0..1, so the offset always lies between offsetMin and offsetMax.
    /// Rotation joints get a zero-width hinge at that offset; for example, min -30 at movement 0
    /// gives -30, wrapped to 330. Position joints get equal min and max stretch.
    /// SetLimitsToOffsetRange puts the full range back.
    /// </summary>
    public void RestrictLimitsToMovement(float movement)
    {
        float offset = Mathf.Lerp(joint.offsetMin, joint.offsetMax, movement);
        if (!isPositionJoint)
        {
            if (offset < 0)
            {
                offset = 360 + offset;
            }
            hingeLimit.hingeAngleOffset = offset;
            hingeLimit.limitAngle = 0f;
        }
        else
        {
            HybridIKNodeStretchLimits stretchLimits = new HybridIKNodeStretchLimits();
            switch (joint.axis)
            {
                case ArticulationJoint.AxisType.PosX:
                    stretchLimits.minStretchLimits = new Vector3(offset, 0f, 0f);
                    stretchLimits.maxStretchLimits = new Vector3(offset, 0f, 0f);
                    break;
                case ArticulationJoint.AxisType.PosY:
                    stretchLimits.minStretchLimits = new Vector3(0f, offset, 0f);
                    stretchLimits.maxStretchLimits = new Vector3(0f, offset, 0f);
                    break;
                case ArticulationJoint.AxisType.PosZ:
                    stretchLimits.minStretchLimits = new Vector3(0f, 0f, offset);
                    stretchLimits.maxStretchLimits = new Vector3(0f, 0f, offset);
                    break;
            }
            jointNode.stretchLimits = stretchLimits;
        }


    }

}
