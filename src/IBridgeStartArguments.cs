/// <summary>
/// Start arguments carrying a version number string and an integer API version.
/// </summary>
public interface IBridgeStartArguments
{
    string VersionNumber { get; }

    int APIVersion { get; }
}
