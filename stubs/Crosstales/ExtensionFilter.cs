// Stand-in for Crosstales FileBrowser: a named list of file extensions for a dialog.
namespace Crosstales.FB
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

        public override string ToString() => Name + " (" + string.Join(", ", Extensions ?? new string[0]) + ")";
    }
}
