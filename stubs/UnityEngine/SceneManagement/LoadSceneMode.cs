// Stand-in for the Unity engine: whether a loaded scene replaces the open ones or is added to them.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }
}
