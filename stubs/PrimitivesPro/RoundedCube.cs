// Stand-in for PrimitivesPro: a box with rounded edges by half extents.
using PrimitivesPro.Primitives;
using UnityEngine;

namespace PrimitivesPro.GameObjects
{
    public class RoundedCube : BaseObject
    {
        public float width;
        public float height;
        public float length;
        public int segments;
        public float roundness;

        public static RoundedCube Create(float width, float height, float length, int segments, float roundness, NormalsType normalsType, PivotPosition pivotPosition)
        {
            RoundedCube cube = CreateObject<RoundedCube>("RoundedCubeMesh");
            cube.width = width;
            cube.height = height;
            cube.length = length;
            cube.segments = segments;
            cube.roundness = roundness;
            cube.normalsType = normalsType;
            cube.pivotPosition = pivotPosition;
            cube.GenerateGeometry();
            return cube;
        }

        protected override Vector3 GetSize() => new Vector3(width * 2f, height * 2f, length * 2f);
    }
}
