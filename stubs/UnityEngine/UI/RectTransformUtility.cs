// Stand-in for UnityEngine.RectTransformUtility: conversions between screen points and the local space of a RectTransform.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        private static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        // Screen point to world point on the plane of the rect: the point itself for overlay canvases (no camera), else a camera ray hit.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // With no camera the point is placed at the rect's depth, ignoring any tilt of the
            // rect; Unity casts a ray along z onto the rect's plane.
            if (cam == null)
            {
                worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
                return true;
            }
            Ray ray = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
            Vector3 origin = rect.position;
            Vector3 normal = rect.TransformPoint(new Vector3(0f, 0f, 1f)) - rect.TransformPoint(Vector3.zero);
            float denom = Dot(ray.direction, normal);
            if (Mathf.Abs(denom) < 1e-9f)
            {
                worldPoint = Vector3.zero;
                return false;
            }
            // A negative distance is accepted here, where Unity fails when the plane lies behind
            // the ray.
            float distance = Dot(origin - ray.origin, normal) / denom;
            worldPoint = ray.origin + ray.direction * distance;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world))
            {
                Vector3 local = rect.InverseTransformPoint(world);
                localPoint = new Vector2(local.x, local.y);
                return true;
            }
            return false;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local))
            {
                return false;
            }
            Rect r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            Vector3 p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }
    }
}
