// Stand-in for Crosstales FileBrowser: no dialog is shown; a dialog answers with NextAnswer (used once) or, when none is set, as a cancel ("").
namespace Crosstales.FB
{
    public static class FileBrowser
    {
        private static string nextAnswer;

        /// <summary>The path the next dialog (of this library or of SFB) answers with; null makes it a cancel.</summary>
        public static string NextAnswer
        {
            get => nextAnswer;
            set => nextAnswer = value;
        }

        /// <summary>Title of the last dialog asked for, for checking.</summary>
        public static string LastTitle { get; private set; }

        internal static string TakeAnswer(string title)
        {
            LastTitle = title;
            string answer = nextAnswer;
            nextAnswer = null;
            return answer ?? string.Empty;
        }

        public static string OpenSingleFile(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            return TakeAnswer(title);
        }

        public static string OpenSingleFile(string title, string directory, params string[] extensions)
        {
            return TakeAnswer(title);
        }

        public static string OpenSingleFolder(string title, string directory = "")
        {
            return TakeAnswer(title);
        }

        public static string SaveFile(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            return TakeAnswer(title);
        }

        public static string SaveFile(string title, string directory, string defaultName, params string[] extensions)
        {
            return TakeAnswer(title);
        }
    }
}
