// Stand-in for Runtime Transform Gizmos: the enums and handle ids that callers name.
namespace RTG
{
    public enum GizmoSpace
    {
        Global,
        Local
    }

    public enum AxisSign
    {
        Positive,
        Negative
    }

    public enum PlaneId
    {
        XY,
        YZ,
        ZX
    }

    public enum GizmoLine3DType
    {
        Thin,
        Box,
        Cylinder
    }

    public enum GizmoShadeMode
    {
        Flat,
        Lit
    }

    public enum GizmoCircle3DBorderType
    {
        Thin,
        CylindricalTorus
    }

    public enum GizmoObjectTransformPivot
    {
        ObjectGroupCenter,
        ObjectMeshPivot
    }

    /// <summary>Ids of the drag handles; a slider id tells its axis (0 x, 1 y, 2 z) and sign.</summary>
    public static class GizmoHandleId
    {
        public const int PXSlider = 1;
        public const int NXSlider = 2;
        public const int NYSlider = 4;
        public const int NZSlider = 6;
        public const int XRotationSlider = 7;
        public const int YRotationSlider = 8;
        public const int ZRotationSlider = 9;

        /// <summary>Axis index of a slider or rotation handle, -1 for others.</summary>
        public static int GetAxis(int handleId)
        {
            if (handleId >= PXSlider && handleId <= NZSlider) return (handleId - 1) / 2;
            if (handleId >= XRotationSlider && handleId <= ZRotationSlider) return handleId - XRotationSlider;
            return -1;
        }

        public static AxisSign GetSign(int handleId)
        {
            return handleId == NXSlider || handleId == NYSlider || handleId == NZSlider ? AxisSign.Negative : AxisSign.Positive;
        }
    }
}
