/// <summary>
/// Modal stage with configure-with-ready-callback, start, end and cancel operations.
/// </summary>
public interface IProWirelessModalStage
{
    void Configure(System.Action onReady);
    void EndStage();
    void StartStage();
    void CancelStage();
}
