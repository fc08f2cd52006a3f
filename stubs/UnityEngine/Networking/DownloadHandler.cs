// Stand-in for the Unity engine: receives a web request's body.
namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; private set; }

        public bool isDone { get; private set; }

        internal virtual void Receive(byte[] bytes, string url)
        {
            data = bytes;
            isDone = true;
        }
    }
}
