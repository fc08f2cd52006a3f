// Stand-in for UnityEngine.GUIUtility: the system clipboard, kept in memory for the running program.
namespace UnityEngine
{
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }
}
