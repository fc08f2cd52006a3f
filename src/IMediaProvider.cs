/*
 * Media source contract that lists media, validates a path, and updates, removes or adds media,
 * with optional command-state registration and completion callbacks.
 */
using System.Collections.Generic;

public interface IMediaProvider
{
    List<MediaPath> GetAllMedia();

    MediaProviderValidMediaResult MediaIsValid(MediaPath mediaPath);

    void UpdateMediaPath(MediaPath originalPath, MediaPath newPath, bool registerCommand, System.Action onComplete);
    void RemoveMedia(MediaPath mediaPath, bool registerCommandState);

    void AddMediaFromPath(MediaPath mediaPath, System.Action onComplete);
}
