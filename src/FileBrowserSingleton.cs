using System;
using System.IO;
using Crosstales.FB;

/// <summary>
/// The one place the program opens file and folder dialogs. Each call hands the chosen path to its
/// callback, or an empty string when the dialog was cancelled. The last folder used is remembered
/// as the start folder of the next dialog that names none.
/// </summary>
public class FileBrowserSingleton
{
    static FileBrowserSingleton _instance;
    public static FileBrowserSingleton Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new FileBrowserSingleton();
            }
            return _instance;
        }
    }

    string lastDirectory = string.Empty;

    public void SaveFile(string title, string directory, string defaultName, ExtensionFilter filter, Action<string> onComplete)
    {
        Finish(FileBrowser.SaveFile(title, StartDirectory(directory), defaultName, filter), onComplete);
    }

    public void SaveFile(string defaultName, string extension, Action<string> onComplete)
    {
        Finish(FileBrowser.SaveFile("Save File", StartDirectory(null), defaultName, extension), onComplete);
    }

    public void OpenFile(string title, string directory, string defaultName, ExtensionFilter filter, Action<string> onComplete)
    {
        Finish(FileBrowser.OpenSingleFile(title, StartDirectory(directory), defaultName, filter), onComplete);
    }

    public void OpenFile(string extension, Action<string> onComplete)
    {
        Finish(FileBrowser.OpenSingleFile("Open File", StartDirectory(null), string.Empty, new ExtensionFilter(extension.ToUpperInvariant() + " File", extension)), onComplete);
    }

    public void OpenFolder(string title, string directory, Action<string> onComplete)
    {
        string path = FileBrowser.OpenSingleFolder(title, StartDirectory(directory)) ?? string.Empty;
        if (path != string.Empty)
        {
            lastDirectory = path;
        }
        onComplete?.Invoke(path);
    }

    /// <summary>
    /// A file path given as the directory starts the dialog in that file's folder.
    /// </summary>
    string StartDirectory(string directory)
    {
        if (string.IsNullOrEmpty(directory))
        {
            return lastDirectory;
        }
        return File.Exists(directory) ? Path.GetDirectoryName(directory) : directory;
    }

    void Finish(string path, Action<string> onComplete)
    {
        path = path ?? string.Empty;
        if (path != string.Empty)
        {
            lastDirectory = Path.GetDirectoryName(path) ?? string.Empty;
        }
        onComplete?.Invoke(path);
    }
}
