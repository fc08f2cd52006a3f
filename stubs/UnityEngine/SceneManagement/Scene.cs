// Stand-in for the Unity engine: a loaded scene (name, build index).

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

        public string name
        {
            get { return SceneManager.Info(handleValue)?.name; }
        }

        public int buildIndex
        {
            get { return SceneManager.Info(handleValue)?.buildIndex ?? -1; }
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.handleValue == b.handleValue;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.handleValue != b.handleValue;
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
