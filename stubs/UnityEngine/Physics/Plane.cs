// Stand-in for the Unity engine: an infinite plane (normal and distance from the origin) with real ray intersection.
namespace UnityEngine
{
    public struct Plane
    {
        private Vector3 normalValue;
        private float distanceValue;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normalValue = inNormal.normalized;
            distanceValue = -Vector3.Dot(normalValue, inPoint);
        }

        /// <summary>True when the ray hits the plane in front of its origin; enter is the distance along the ray (negative for a hit behind, 0 when parallel).</summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normalValue);
            float toPlane = -Vector3.Dot(ray.origin, normalValue) - distanceValue;
            if (Mathf.Approximately(along, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = toPlane / along;
            return enter > 0f;
        }
    }
}
