/// <summary>
/// Holder of an asset bundle checkout; the streaming asset manager keeps a bundle loaded while any
/// holder has it checked out.
/// </summary>
public interface IAssetBundleCheckOut
{
}
