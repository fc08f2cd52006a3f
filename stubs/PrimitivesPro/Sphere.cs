// Stand-in for PrimitivesPro: a (hemi)sphere shape by radius.
using PrimitivesPro.Primitives;
using UnityEngine;

namespace PrimitivesPro.GameObjects
{
    public class Sphere : BaseObject
    {
        public float radius;
        public int segments;
        public float hemisphere;
        public float innerRadius;
        public float slice;

        public static Sphere Create(float radius, int segments, float hemisphere, float innerRadius, float slice, NormalsType normalsType, PivotPosition pivotPosition)
        {
            Sphere sphere = CreateObject<Sphere>("SphereMesh");
            sphere.radius = radius;
            sphere.segments = segments;
            sphere.hemisphere = hemisphere;
            sphere.innerRadius = innerRadius;
            sphere.slice = slice;
            sphere.normalsType = normalsType;
            sphere.pivotPosition = pivotPosition;
            sphere.GenerateGeometry();
            return sphere;
        }

        protected override Vector3 GetSize() => new Vector3(radius * 2f, radius * 2f * (1f - hemisphere), radius * 2f);
    }
}
