// Stand-in for the Unity engine: a capsule collider (center, radius, height along axis 0 = x, 1 = y, 2 = z).
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override Bounds LocalBounds()
        {
            float diameter = radius * 2f;
            float length = Mathf.Max(height, diameter);
            Vector3 size = new Vector3(direction == 0 ? length : diameter, direction == 1 ? length : diameter, direction == 2 ? length : diameter);
            return new Bounds(center, size);
        }
    }
}
