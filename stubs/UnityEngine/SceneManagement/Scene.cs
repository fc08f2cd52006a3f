// Stand-in for the Unity engine: a loaded scene (its build index).

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly int handleValue;

        internal Scene(int handle)
        {
            handleValue = handle;
        }

        public int handle
        {
            get { return handleValue; }
        }

        public int buildIndex
        {
            get { return SceneManager.Info(handleValue)?.buildIndex ?? -1; }
        }

        public override bool Equals(object other)
        {
            return other is Scene s && s.handleValue == handleValue;
        }

        public override int GetHashCode()
        {
            return handleValue;
        }
    }
}
