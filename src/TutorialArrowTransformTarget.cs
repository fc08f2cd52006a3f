/*
 * Names a scene spot by ID for the tutorial arrow, together with the angle and offset the arrow
 * uses there.
 */
using UnityEngine;

public class TutorialArrowTransformTarget : MonoBehaviour
{
    public string ID;
    public float rotation;
    public float offset;
}
