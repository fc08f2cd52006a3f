// Stand-in for PrimitivesPro: a generated shape on its own GameObject with a MeshFilter and MeshRenderer; the mesh holds only the shape's bounds.
using PrimitivesPro.Primitives;
using UnityEngine;

namespace PrimitivesPro.GameObjects
{
    public abstract class BaseObject : MonoBehaviour
    {
        public NormalsType normalsType = NormalsType.Vertex;
        public PivotPosition pivotPosition = PivotPosition.Center;

        protected static T CreateObject<T>(string name) where T : BaseObject
        {
            GameObject go = new GameObject(name);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            return go.AddComponent<T>();
        }

        /// <summary>Size of the shape's bounding box.</summary>
        protected abstract Vector3 GetSize();

        public void GenerateGeometry()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null) return;
            Mesh mesh = filter.sharedMesh;
            if (mesh == null)
            {
                mesh = new Mesh();
                mesh.name = GetType().Name;
                filter.sharedMesh = mesh;
            }
            Vector3 size = GetSize();
            Vector3 center = Vector3.zero;
            if (pivotPosition == PivotPosition.Bottom) center.y = size.y / 2f;
            else if (pivotPosition == PivotPosition.Top) center.y = -size.y / 2f;
            mesh.bounds = new Bounds(center, size);
        }
    }
}
