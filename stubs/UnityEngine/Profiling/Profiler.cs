// Stand-in for the Unity engine: the profiler, whose namespace the program's files name; none of its calls are made here.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}
