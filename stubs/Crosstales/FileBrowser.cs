// Stand-in for Crosstales FileBrowser: no dialog is shown; a dialog answers with NextAnswer (used once) or, when none is set, as a cancel ("").
namespace Crosstales.FB
{
    public static class FileBrowser
    {
        private static string nextAnswer;

        /// <summary>The path the next dialog answers with; null makes it a cancel.</summary>
        public static string NextAnswer
        {
            get => nextAnswer;
            set => nextAnswer = value;
        }

        internal static string TakeAnswer()
        {
            string answer = nextAnswer;
            nextAnswer = null;
            return answer ?? string.Empty;
        }

        public static string OpenSingleFile(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            return TakeAnswer();
        }

        public static string OpenSingleFolder(string title, string directory = "")
        {
            return TakeAnswer();
        }

        public static string SaveFile(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            return TakeAnswer();
        }

        public static string SaveFile(string title, string directory, string defaultName, params string[] extensions)
        {
            return TakeAnswer();
        }
    }
}
