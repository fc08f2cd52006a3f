// Stand-in for the Unity engine: Random, which the program names in a using alias and calls nothing of.
namespace UnityEngine
{
    public static class Random
    {
    }
}
