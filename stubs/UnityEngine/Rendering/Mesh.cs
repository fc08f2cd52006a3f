// Stand-in for the Unity engine: mesh data (vertices, triangles, normals, uv) with real bounds.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private int[] triangleArray = new int[0];
        private Vector3[] normalArray = new Vector3[0];
        private Vector2[] uvArray = new Vector2[0];

        public Bounds bounds { get; set; }

        /// <summary>Copies in and out, like the engine; setting recalculates the bounds.</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set
            {
                vertexArray = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public int[] triangles
        {
            get { return (int[])triangleArray.Clone(); }
            // Indices are stored without checking them against the vertex count, unlike Unity,
            // which rejects triangles that reference vertices past the end of the vertex array and
            // logs an error.
            set { triangleArray = value != null ? (int[])value.Clone() : new int[0]; }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])normalArray.Clone(); }
            // Any length is accepted here, unlike Unity, which logs an error and keeps the old
            // normals when the array's size differs from the vertex count.
            set { normalArray = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvArray.Clone(); }
            set { uvArray = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = default;
                return;
            }
            Bounds b = new Bounds(vertexArray[0], Vector3.zero);
            for (int i = 1; i < vertexArray.Length; i++)
            {
                b.Encapsulate(vertexArray[i]);
            }
            bounds = b;
        }
    }
}
