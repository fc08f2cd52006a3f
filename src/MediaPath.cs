using System;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// Where a media file (audio, video, 3D model) lives. The path is kept both absolute and relative to
/// the project file, so a project moved together with its media still finds it. Media from an asset
/// bundle has assetBundlePath set, and its path is the asset name inside that bundle.
/// </summary>
public class MediaPath
{
    public enum MediaType
    {
        Unknown,
        Audio,
        Video,
        PlatformIncompatibleVideo,
        Model
    }

    [JsonProperty]
    private string absolutePath;
    [JsonProperty]
    private string relativePath;

    public string assetBundlePath;

    [JsonIgnore]
    public bool IsStreamingAsset { get { return assetBundlePath != null; } }

    public MediaPath(string path)
    {
        absolutePath = path;
        UpdateRelativePath();
    }

    public MediaPath(string assetPath, string assetBundlePath)
    {
        absolutePath = assetPath;
        this.assetBundlePath = assetBundlePath;
    }

    [JsonConstructor]
    private MediaPath()
    {
    }

    /// <summary>
    /// The full path to open the file with, or, with full false, the shorter form for display
    /// (relative to the project file where there is one).
    /// </summary>
    public string GetPath(bool full = true)
    {
        if (!full && !IsStreamingAsset && !string.IsNullOrEmpty(relativePath))
        {
            return relativePath;
        }
        return absolutePath;
    }

    public string GetName(bool includeExtension = true)
    {
        return includeExtension ? Path.GetFileName(absolutePath) : Path.GetFileNameWithoutExtension(absolutePath);
    }

    /// <summary>
    /// Lower case, with the period (".wav").
    /// </summary>
    public string GetExtension()
    {
        return Path.GetExtension(absolutePath ?? string.Empty).ToLowerInvariant();
    }

    public bool Exists()
    {
        return IsStreamingAsset || File.Exists(absolutePath);
    }

    public MediaType GetMediaType()
    {
        string extension = GetExtension();
        if (MediaManager.Instance.GetPlatformAudioExtensions(true).Contains(extension))
        {
            return MediaType.Audio;
        }
        if (MediaManager.Instance.GetPlatformVideoExtensions(true).Contains(extension))
        {
            return MediaType.Video;
        }
        if (MediaManager.Instance.GetPlatformIncompatableVideoExtensions(true).Contains(extension))
        {
            return MediaType.PlatformIncompatibleVideo;
        }
        if (CustomModelManager.Instance.GetPlatformModelExtensions(true).Contains(extension))
        {
            return MediaType.Model;
        }
        return MediaType.Unknown;
    }

    /// <summary>
    /// After the project file was opened from or saved to another folder: a file still at its
    /// absolute path gets a new relative path; otherwise the relative path is followed from the new
    /// folder.
    /// </summary>
    public void UpdatePathOnSaveFileChangedDirectory()
    {
        if (IsStreamingAsset)
        {
            return;
        }
        string projectDirectory = GetProjectDirectory();
        if (File.Exists(absolutePath) || projectDirectory == null || string.IsNullOrEmpty(relativePath))
        {
            UpdateRelativePath();
            return;
        }
        string candidate = Path.GetFullPath(Path.Combine(projectDirectory, relativePath));
        if (File.Exists(candidate))
        {
            absolutePath = candidate;
        }
    }

    private void UpdateRelativePath()
    {
        string projectDirectory = GetProjectDirectory();
        relativePath = projectDirectory != null && !string.IsNullOrEmpty(absolutePath)
            ? Path.GetRelativePath(projectDirectory, absolutePath) : null;
    }

    private static string GetProjectDirectory()
    {
        if (!StudioSaveLoad.FilePathExists)
        {
            return null;
        }
        string directory = Path.GetDirectoryName(StudioSaveLoad.FilePath);
        return string.IsNullOrEmpty(directory) ? null : directory;
    }

    /// <summary>
    /// Two paths are equal when they name the same file (in the same asset bundle, if any), so the
    /// same media is found again whichever MediaPath object names it.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is MediaPath other && Path.GetFullPath(absolutePath) == Path.GetFullPath(other.absolutePath) && assetBundlePath == other.assetBundlePath;
    }

    /// <summary>
    /// From the file name, which stays the same when the path is followed to a moved project's
    /// folder, so a path kept as a dictionary key is still found.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(GetName(), assetBundlePath);
    }

    public static bool operator ==(MediaPath a, MediaPath b)
    {
        return ReferenceEquals(a, b) || (a is not null && a.Equals(b));
    }

    public static bool operator !=(MediaPath a, MediaPath b)
    {
        return !(a == b);
    }

    public override string ToString()
    {
        return GetPath(true);
    }
}
