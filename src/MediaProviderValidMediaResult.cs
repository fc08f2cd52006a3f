/// <summary>
/// Whether a media file can be used, and why not when it cannot.
/// </summary>
public class MediaProviderValidMediaResult
{
    public bool isValid;
    public string errorString;

    public MediaProviderValidMediaResult(bool isValid, string errorString)
    {
        this.isValid = isValid;
        this.errorString = isValid ? string.Empty : errorString;
    }
}
