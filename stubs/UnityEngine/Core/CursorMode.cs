// Stand-in for the Unity engine: how a cursor image is rendered.
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }
}
