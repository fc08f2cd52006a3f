// Stand-in for Runtime Transform Gizmos: transform helpers.
using UnityEngine;

namespace RTG
{
    public static class TransformEx
    {
        /// <summary>Moves the transform to where it would be if it were scaled about the pivot along its own axes.</summary>
        public static void MoveAsIfScaled(Transform transform, Vector3 scaleFactor, Vector3 pivot)
        {
            Quaternion rotation = transform.rotation;
            Vector3 local = Quaternion.Inverse(rotation) * (transform.position - pivot);
            transform.position = pivot + rotation * Vector3.Scale(local, scaleFactor);
        }
    }
}
