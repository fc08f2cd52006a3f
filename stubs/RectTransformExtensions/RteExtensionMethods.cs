// Stand-in for the RectTransform extensions plug-in: reads and sets a UI rect's position and size, in its parent's space or in screen pixels.
namespace UnityEngine
{
    public enum CoordinateSystem
    {
        // Measured in the parent's space from the lower-left corner of the parent's rect.
        IgnoreAnchorsAndPivot,
        // Measured in world (screen pixel) space.
        ScreenSpacePixels
    }

    public static class RteExtensionMethods
    {
        // The lower-left corner of the rect, or its centre when pivotCentered.
        public static Vector2 GetPosition(this RectTransform rt, CoordinateSystem system = CoordinateSystem.IgnoreAnchorsAndPivot, bool pivotCentered = false)
        {
            Vector3[] c = Corners(rt, system);
            return pivotCentered ? (Vector2)((c[0] + c[2]) * 0.5f) : (Vector2)c[0];
        }

        public static Vector2 GetSize(this RectTransform rt, CoordinateSystem system = CoordinateSystem.IgnoreAnchorsAndPivot)
        {
            Vector3[] c = Corners(rt, system);
            return new Vector2(c[2].x - c[0].x, c[2].y - c[0].y);
        }

        public static void SetPositionX(this RectTransform rt, float x, CoordinateSystem system = CoordinateSystem.IgnoreAnchorsAndPivot, bool pivotCentered = false)
        {
            Move(rt, new Vector2(x - rt.GetPosition(system, pivotCentered).x, 0f), system);
        }

        public static void SetWidth(this RectTransform rt, float width, CoordinateSystem system = CoordinateSystem.IgnoreAnchorsAndPivot, bool pivotCentered = false)
        {
            rt.SetSize(new Vector2(width, rt.GetSize(system).y), system, pivotCentered);
        }

        public static void SetHeight(this RectTransform rt, float height, CoordinateSystem system = CoordinateSystem.IgnoreAnchorsAndPivot, bool pivotCentered = false)
        {
            rt.SetSize(new Vector2(rt.GetSize(system).x, height), system, pivotCentered);
        }

        // Resizes the rect while its position (corner or centre) stays where it was.
        public static void SetSize(this RectTransform rt, Vector2 size, CoordinateSystem system = CoordinateSystem.IgnoreAnchorsAndPivot, bool pivotCentered = false)
        {
            Vector2 before = rt.GetPosition(system, pivotCentered);
            Vector3 scale = system == CoordinateSystem.ScreenSpacePixels ? rt.lossyScale : rt.localScale;
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, scale.x != 0f ? size.x / scale.x : 0f);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, scale.y != 0f ? size.y / scale.y : 0f);
            Move(rt, before - rt.GetPosition(system, pivotCentered), system);
        }

        private static Vector3[] Corners(RectTransform rt, CoordinateSystem system)
        {
            Vector3[] corners = new Vector3[4];
            if (system == CoordinateSystem.ScreenSpacePixels)
            {
                rt.GetWorldCorners(corners);
                return corners;
            }
            rt.GetLocalCorners(corners);
            RectTransform parent = rt.parent as RectTransform;
            Vector3 origin = parent != null ? (Vector3)parent.rect.min : Vector3.zero;
            for (int i = 0; i < 4; i++)
            {
                corners[i] = rt.localPosition + Vector3.Scale(corners[i], rt.localScale) - origin;
            }
            return corners;
        }

        // Shifts the rect by a distance given in the chosen space.
        private static void Move(RectTransform rt, Vector2 delta, CoordinateSystem system)
        {
            if (system == CoordinateSystem.ScreenSpacePixels && rt.parent != null)
            {
                Vector3 s = rt.parent.lossyScale;
                delta = new Vector2(s.x != 0f ? delta.x / s.x : 0f, s.y != 0f ? delta.y / s.y : 0f);
            }
            rt.localPosition += (Vector3)delta;
        }
    }
}
