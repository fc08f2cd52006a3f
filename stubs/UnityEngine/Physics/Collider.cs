// Stand-in for the Unity engine: base of the colliders; its world bounds are really worked out from the shape and the Transform.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;

        /// <summary>World-space axis-aligned box around the collider.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                return TransformBounds(transform, local.center, local.extents);
            }
        }

        /// <summary>The shape's box in the collider's own space.</summary>
        internal virtual Bounds LocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>Encloses the 8 corners of a local box carried into world space.</summary>
        internal static Bounds TransformBounds(Transform transform, Vector3 center, Vector3 extents)
        {
            Bounds world = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + new Vector3((i & 1) == 0 ? -extents.x : extents.x, (i & 2) == 0 ? -extents.y : extents.y, (i & 4) == 0 ? -extents.z : extents.z);
                world.Encapsulate(transform.TransformPoint(corner));
            }
            return world;
        }
    }
}
