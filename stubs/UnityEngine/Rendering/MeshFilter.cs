// Stand-in for the Unity engine: holds the mesh a renderer would draw.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh meshValue;

        public Mesh sharedMesh
        {
            get { return meshValue; }
            set { meshValue = value; }
        }

        /// <summary>The filter's own mesh: an empty one is made when there is none.</summary>
        public Mesh mesh
        {
            get
            {
                if (meshValue == null)
                {
                    meshValue = new Mesh();
                }
                return meshValue;
            }
            set { meshValue = value; }
        }
    }
}
