/*
 * Gives the asset bundle check-out an always-empty list of streaming asset media paths.
 */
using System.Collections.Generic;

public class StreamingAssetMediaPathFromEditorSelectionUtil : IAssetBundleCheckOut
{
    public List<MediaPath> GetStreamingAssetMediaPaths()
    {
        // Always return an empty list for now in build
        return new List<MediaPath>();
    }
}
