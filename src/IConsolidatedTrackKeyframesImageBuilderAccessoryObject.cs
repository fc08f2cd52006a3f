/// <summary>
/// Accessory view placed at an x position between a frame and the next one, and removable through
/// Destroy.
/// </summary>
public interface IConsolidatedTrackKeyframesImageBuilderAccessoryObject
{
    void SetView(IFrameContainer kf, IFrameContainer nextFrame, float xPos, float distanceInContainerBetweenFrames, IConsolodatedTrackKeyframesViewDataProvider dataProvider);

    void Destroy();
}
