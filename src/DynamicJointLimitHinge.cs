using UnityEngine;

/// <summary>
/// Lets an IK node turn only about mainAxis, within limitAngle degrees either side of
/// hingeAngleOffset. Angles are measured from the local rotation the node had when this limit
/// was added.
/// </summary>
public class DynamicJointLimitHinge : MonoBehaviour
{
    public Vector3 mainAxis = Vector3.right;
    public float limitAngle = 180f;
    public float hingeAngleOffset = 0f;

    private Quaternion referenceLocalRotation;

    private void Awake()
    {
        referenceLocalRotation = transform.localRotation;
    }

    /// <summary>
    /// The angle about mainAxis of a local rotation, from the reference, in -180..180.
    /// </summary>
    public float GetHingeAngle(Quaternion localRotation)
    {
        Quaternion delta = Quaternion.Inverse(referenceLocalRotation) * localRotation;
        Vector3 axis = mainAxis.normalized;
        float along = Vector3.Dot(new Vector3(delta.x, delta.y, delta.z), axis);
        return Mathf.DeltaAngle(0f, 2f * Mathf.Atan2(along, delta.w) * Mathf.Rad2Deg);
    }

    /// <summary>
    /// Drops any turn off the hinge axis and clamps the turn about it into the allowed range.
    /// </summary>
    public Quaternion Constrain(Quaternion localRotation)
    {
        float angle = GetHingeAngle(localRotation);
        float fromCentre = Mathf.Clamp(Mathf.DeltaAngle(hingeAngleOffset, angle), -limitAngle, limitAngle);
        return referenceLocalRotation * Quaternion.AngleAxis(hingeAngleOffset + fromCentre, mainAxis.normalized);
    }

    public void Apply()
    {
        transform.localRotation = Constrain(transform.localRotation);
    }
}
