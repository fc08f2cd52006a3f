// Stand-in for PrimitivesPro: a super-ellipsoid by half extents and shape exponents.
using UnityEngine;

namespace PrimitivesPro.GameObjects
{
    public class SuperEllipsoid : BaseObject
    {
        public float width;
        public float height;
        public float length;
        public int segments;
        public float n1;
        public float n2;

        public static SuperEllipsoid Create(float width, float height, float length, int segments, float n1, float n2)
        {
            SuperEllipsoid shape = CreateObject<SuperEllipsoid>("SuperEllipsoidMesh");
            shape.width = width;
            shape.height = height;
            shape.length = length;
            shape.segments = segments;
            shape.n1 = n1;
            shape.n2 = n2;
            shape.GenerateGeometry();
            return shape;
        }

        protected override Vector3 GetSize() => new Vector3(width * 2f, height * 2f, length * 2f);
    }
}
