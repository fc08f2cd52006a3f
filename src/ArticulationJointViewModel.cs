/*
 * Shows one articulation joint in the scene. Configure stores the joint and hides the
 * center-of-mass marker. SetAxis turns the direction transform to the chosen axis and activates
 * either the rotation hint or the translation hint. The remaining methods toggle the hint parent,
 * scale the hints and sphere, and show, hide or move the center-of-mass marker in local
 * coordinates.
 */
using UnityEngine;
using static ArticulationJoint;

public class ArticulationJointViewModel : MonoBehaviour
{
    public Transform directionTransform;
    public GameObject hintParent;
    public GameObject rotationHint;
    public GameObject translationHint;
    public GameObject sphere;
    public GameObject nodeCenterOfMassTarget;
    public Transform modelParent;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void Configure(ArticulationJoint joint) {
        articulationJoint = joint;

        // The marker stays hidden until ShowCenterOfMass is called.
        nodeCenterOfMassTarget.SetActive(false);
    }

    public void SetAxis(AxisType axis) {
        this.axis = axis;

        // These rotations turn the transform's local up onto +X, +Y or +Z. For example,
        // Euler(0,0,-90) takes (0,1,0) to (1,0,0). Position and rotation types on the same axis
        // share one orientation.
        switch (axis) {
            case AxisType.PosX:
            case AxisType.RotX:
                directionTransform.localRotation = Quaternion.Euler(0,0,-90);
                break;
            case AxisType.PosY:
            case AxisType.RotY:
                directionTransform.localRotation = Quaternion.Euler(0,0,0);
                break;
            case AxisType.PosZ:
            case AxisType.RotZ:
                directionTransform.localRotation = Quaternion.Euler(90,0,0);
                break;
        }

        // This switch only chooses the hint shape, so exactly one of the two hints is left active
        // for any listed axis.
        switch (axis) {
            case AxisType.PosX:
            case AxisType.PosY:
            case AxisType.PosZ:
                rotationHint.SetActive(false);
                translationHint.SetActive(true);
                break;
            case AxisType.RotX:
            case AxisType.RotY:
            case AxisType.RotZ:
                rotationHint.SetActive(true);
                translationHint.SetActive(false);
                break;
        }
    }

    private ArticulationJoint articulationJoint;

    /// <summary>
    /// Holds the last axis passed to SetAxis.
    /// </summary>
    private ArticulationJoint.AxisType axis;

    public void ShowHint() {
        hintParent.SetActive(true);
    }

    public void HideHint() {
        hintParent.SetActive(false);
    }

    public void UpdateSize(float size) {
        // The same factor is applied on all three axes of all three objects, so they keep their
        // proportions. It replaces the previous scale rather than multiplying it.
        rotationHint.transform.localScale = new Vector3(size, size, size);
        translationHint.transform.localScale = new Vector3(size, size, size);
        sphere.transform.localScale = new Vector3(size, size, size);
    }

    public void ShowCenterOfMass(Vector3 localPosition) {
        nodeCenterOfMassTarget.SetActive(true);
        nodeCenterOfMassTarget.transform.localPosition = localPosition;
    }

    public void HideCenterOfMass() {
        nodeCenterOfMassTarget.SetActive(false);
    }

    /// <summary>
    /// This only moves the marker and leaves its visibility alone, so a hidden marker stays hidden.
    /// </summary>
    public void UpdateCenterOfMassPosition(Vector3 localPosition) {
        nodeCenterOfMassTarget.transform.localPosition = localPosition;
    }
}
