// Stand-in for the Unity engine: draws a MeshFilter's mesh (here: holds its materials only).
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
