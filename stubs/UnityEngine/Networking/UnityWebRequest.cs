// Stand-in for the Unity engine: a web request. There is no network here: file:// URLs really read the
// local file; any other URL fails with a connection error.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        public string url;
        public string method;
        public DownloadHandler downloadHandler;

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        /// <summary>Runs the request at once; the operation is already done when returned.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation(this);
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = LocalPath(url);
                if (path != null)
                {
                    try
                    {
                        byte[] bytes = File.ReadAllBytes(path);
                        responseCode = 200;
                        downloadHandler?.Receive(bytes, url);
                        result = Result.Success;
                    }
                    catch (Exception e)
                    {
                        Fail(Result.ConnectionError, "Cannot read file: " + e.Message);
                    }
                }
                else
                {
                    Fail(Result.ConnectionError, "Cannot connect to destination host");
                }
            }
            else
            {
                Fail(Result.ConnectionError, "Cannot connect to destination host");
            }
            isDone = true;
            operation.Complete();
            return operation;
        }

        /// <summary>The file a file:// URL names, as written or percent-decoded; null if neither exists.</summary>
        private static string LocalPath(string fileUrl)
        {
            string raw = fileUrl.Substring("file://".Length);
            if (File.Exists(raw))
            {
                return raw;
            }
            string decoded = Uri.UnescapeDataString(raw);
            if (File.Exists(decoded))
            {
                return decoded;
            }
            // file:///C:/x on Windows leaves a leading slash before the drive letter.
            if (decoded.Length > 2 && decoded[0] == '/' && decoded[2] == ':' && File.Exists(decoded.Substring(1)))
            {
                return decoded.Substring(1);
            }
            return null;
        }

        private void Fail(Result failure, string message)
        {
            result = failure;
            error = message;
        }

        public void Dispose()
        {
            downloadHandler = null;
        }
    }
}
