// Stand-in for StandaloneFileBrowser: no dialog is shown; it answers with the same shared setting as Crosstales.FB.FileBrowser.NextAnswer (used once), else as a cancel.
using Crosstales.FB;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string answer = FileBrowser.TakeAnswer(title);
            return answer.Length == 0 ? new string[0] : new[] { answer };
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            return FileBrowser.TakeAnswer(title);
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            return FileBrowser.TakeAnswer(title);
        }
    }
}
