/*
 * Pairs one model path with the position and rotation offsets for its pivot, as kept by
 * CustomModelMedia.
 */
using UnityEngine;
using JalveVio.Bottango.Articulation;

public class CustomModelPivotOffset
{
    public ModelInternalPath path;
    public Vector3 positionOffset;
    public Quaternion rotationOffset;

    public CustomModelPivotOffset(ModelInternalPath path, Vector3 positionOffset, Quaternion rotationOffset)
    {
        this.path = path;
        this.positionOffset = positionOffset;
        this.rotationOffset = rotationOffset;
    }

    public CustomModelPivotOffset() { }
}
